/*
 * Rebinds one input action, found by this GameObject's name, separately for gamepad and
 * mouse-and-keyboard, and stores the overrides in GameStatus settings. Load must run before any
 * rebind: it resolves the GameStatus, the two label texts and the action, and applies saved
 * overrides. Each rebind button starts an interactive rebinding. When it completes, the whole
 * asset's overrides are saved as JSON, and for composites the next part is rebound automatically.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class ControlRebind : MonoBehaviour {

    public InputActionAsset inputActions;

    InputAction action;

    /// <summary>
    /// Indexed by Scheme: slot 0 holds the gamepad label and slot 1 the mouse-and-keyboard label.
    /// </summary>
    TextMeshProUGUI[] text = new TextMeshProUGUI[2];

    GameStatus game;

    /// <summary>
    /// Enum values serve both as label indices and as binding indices, so the action's binding 0 is
    /// treated as gamepad and binding 1 as mouse-and-keyboard.
    /// </summary>
    enum Scheme {
        GAMEPAD,
        MNK
    }

    InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    public void Load() {
        game = FindObjectOfType<GameStatus>();
        text[(int)Scheme.GAMEPAD] = transform.Find("Gamepad").Find("Text").GetComponent<TextMeshProUGUI>();
        text[(int)Scheme.MNK] = transform.Find("MnK").Find("Text").GetComponent<TextMeshProUGUI>();
        action = inputActions.FindAction(gameObject.name);
        LoadBindings();
        if (action == null) {
            Debug.LogError($"Action '{gameObject.name}' not found.");
            return;
        }


        for (int i = 0; i < 2; i++) {
            print(name + " " + action.bindings[i].path);
            text[i].text = action.GetBindingDisplayString(i);
        }
        
    }

    public void RebindGamepad() {
        Rebind(Scheme.GAMEPAD);
    }

    public void RebindMnK() {
        Rebind(Scheme.MNK);
    }

    void Rebind(Scheme scheme = Scheme.GAMEPAD) {

        
        if (action.bindings[(int)scheme].isComposite) {

            // For a composite, rebinding begins at the first part right after it. For example,
            // scheme MNK (1) pointing at a composite starts at binding 2.
            int compositeBindingIndex = (int)scheme + 1;

            if (compositeBindingIndex < action.bindings.Count) {
                if (action.bindings[compositeBindingIndex].isPartOfComposite) {
                    StartRebind(scheme, compositeBindingIndex);
                }
            }
        } else {
            StartRebind(scheme, (int)scheme);
        }
    }

    void StartRebind(Scheme scheme, int bindingIndex) {

        // Cancelling any running operation keeps two interactive rebinds from competing. The
        // action stays disabled while it listens for input.
        rebindingOperation?.Cancel();

        action.Disable();
        text[(int)scheme].text = "Press a button...";

        rebindingOperation = action.PerformInteractiveRebinding(bindingIndex);

        rebindingOperation.OnCancel(
           operation => {
                text[(int)scheme].text = action.GetBindingDisplayString(bindingIndex);
                action.Enable();
                operation.Dispose();
            });

        rebindingOperation.OnComplete(
            operation => {
                print("remapped " + name);


                text[(int)scheme].text = operation.selectedControl.ToString();
                text[(int)scheme].text = action.GetBindingDisplayString(bindingIndex);
                for(int i = 0; i < action.bindings.Count; i++) {
                    print(action.bindings[i].path);
                }

                action.Enable();
                print(rebindingOperation.expectedControlType);
                print(rebindingOperation.selectedControl);
                SaveBindings();


                rebindingOperation.Dispose();

                // Chains through composite parts: after part N is rebound, part N+1 is rebound if
                // it belongs to the composite, so a four-part composite takes four presses.
                int nextBindingIndex = bindingIndex + 1;


                if (nextBindingIndex < action.bindings.Count) {
                    if (action.bindings[nextBindingIndex].isPartOfComposite) {
                        StartRebind(scheme, nextBindingIndex);
                    } 
                }
            });

        rebindingOperation.Start();
    }

    void SaveBindings() {
        string rebinds = inputActions.SaveBindingOverridesAsJson();
        print(rebinds);
        game.settings.controls = rebinds;
        game.saveSettings();
    }

    void LoadBindings() {
        string rebinds = game.settings.controls;
        print(rebinds);
        // Missing or empty settings keep the asset's default bindings, and exceptions from
        // malformed JSON are swallowed.
        if (!string.IsNullOrEmpty(rebinds) && rebinds != "") {
            try {
                inputActions.LoadBindingOverridesFromJson(rebinds);
            } catch (System.Exception) {
            }
        }
    }
}
