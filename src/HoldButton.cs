/*
 * Fills a bar while the button is held, either by pointer or by the Submit action while this
 * button is selected. When the hold lasts holdDuration seconds, it fires onComplete. Update grows
 * value from 0 to 1 and sizes the slider to that fraction of the bar length; releasing resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler{
    public UnityEvent onComplete;
    public InputActionAsset inputActions;
    public RectTransform slider;
    public float holdDuration; // Time in seconds to hold before action

    private bool isHolding = false;
    private float value = 0;
    private float maxValue;
    
    void Start() {
        inputActions.FindAction("Submit").performed += Down;
        inputActions.FindAction("Submit").canceled += Up;
        // The full bar length is the button's width less 20.
        maxValue = transform.GetComponent<RectTransform>().sizeDelta.x - 20;
    }

    void OnDestroy() {
        inputActions.FindAction("Submit").performed -= Down;
        inputActions.FindAction("Submit").canceled -= Up;
    }

    void Update() {
        if (isHolding) {
            // Unscaled time keeps the bar filling while timeScale is 0. With holdDuration 2, value
            // reaches 1 after 2 s.
            value += Time.unscaledDeltaTime / holdDuration;
            if (value >= 1) {
                onComplete.Invoke();
                
                // onComplete fires once, and the next frame resets value to 0.
                isHolding = false;
            }
        }
        else value = 0;
        slider.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxValue * value);
    }

    public void Down(InputAction.CallbackContext ctx) {
        if (EventSystem.current.currentSelectedGameObject == this.gameObject) {
            isHolding = true;
        }
    }

    public void Up(InputAction.CallbackContext ctx) {
        if (EventSystem.current.currentSelectedGameObject == this.gameObject) {
            isHolding = false;
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        isHolding = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        isHolding = false;
    }
}
