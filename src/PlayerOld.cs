/*
 * Drives a first-person player body: Start looks up the health slider, prompt, crosshair indicator
 * and blood overlay under GameStatus. Update casts a 3-unit ray through the mouse and reacts to
 * targets by object name. FixedUpdate moves the rigidbody, turns the view and clamps the camera
 * pitch, and it calls die on every physics step while health is zero. Trigger callbacks heal
 * inside lanterns and hurt inside blood.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerOld : MonoBehaviour {
    public float speed;
    public float mouseSensitivity;
    /// <summary>
    /// Added to health on each physics step inside a Lantern; standing inside Blood subtracts three
    /// times this amount.
    /// </summary>
    float healRate = 1;
    float drainRate = 0.05f;
    /// <summary>
    /// Each bite multiplies drainRate by this, so 0.05 becomes 0.075 and then 0.1125.
    /// </summary>
    float drainRateMultiplier = 1.5f;
    /// <summary>
    /// Tracks whether footsteps are playing, so the sound starts and stops only on changes.
    /// </summary>
    bool walking;

    Slider health;
    Text prompt;
    Transform crosshairIndicator;
    Transform blood;

    GameStatus game;
    
    void Start() {
        Debug.Log("start player");
        Cursor.lockState = CursorLockMode.Locked;
        game = FindObjectOfType<GameStatus>();
        health = game.transform.Find("Health").GetComponent<Slider>();
        prompt = game.transform.Find("Prompt").GetComponent<Text>();
        crosshairIndicator = game.transform.Find("Crosshair").Find("Indicator");
        blood = game.transform.Find("Blood");

        health.maxValue = 100;
        health.value = 100;
        prompt.text = "Level " + game.save.level;
        blood.gameObject.SetActive(false);

        walking = false;
    }

    void Update() {
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 3)) {
            showInteract(hit.transform.CompareTag("Interact"));
            // Targets are matched by object name; the Interact tag only controls the crosshair
            // indicator.
            switch (hit.transform.name) {
                case "Blob":
                    // GetKey is true on every frame the button is held, so a held click repeats
                    // the action each frame.
                    if (Input.GetKey(KeyCode.Mouse0)) {
                        hit.transform.GetComponent<Blob>().Bite();
                        // A bite refills health to 100 but raises the drain rate.
                        drainRate *= drainRateMultiplier;
                        health.value = 100;
                        game.PlaySound("bite");
                        game.PlaySound("death");
                    }
                    break;
                case "Coffin":
                    if (Input.GetKey(KeyCode.Mouse0)) {
                        game.PlaySound("coffin");
                    }
                    break;
                case "Button":
                    if (Input.GetKey(KeyCode.Mouse0)) {
                        hit.transform.parent.gameObject.SetActive(false);
                        FindObjectOfType<GameStatus>().PlaySound("door");
                    }
                    break;
            }
        } else {
            showInteract(false);
        }
    }
    public void die(string message) {
        health.value = 0;
        game.StopSound("footsteps");
        prompt.text = message + "\nclick to restart level";
        blood.gameObject.SetActive(true);
    }
    public void showInteract(bool show) {
        crosshairIndicator?.gameObject.SetActive(show);
    }

    void FixedUpdate() {
        // Once health reaches zero, movement and look input stop being applied.
        if (health.value <= 0) {
            die("You were consumed by your blood.");
        } else {
            if (Input.GetKey(KeyCode.Mouse0)) {
                prompt.text = "";
            }
            float vert = Input.GetAxis("Vertical");
            float hori = Input.GetAxis("Horizontal");
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");

            Rigidbody rb = GetComponent<Rigidbody>();
            // Strafing uses speed / 10, half the forward speed / 5.
            Vector3 velocity = transform.forward * vert * speed / 5 + transform.right * hori * speed / 10;

            // footsteps sfx
            if (velocity.magnitude > 0) {
                if (!walking) {
                    game.PlaySound("footsteps");
                }
                walking = true;
            } else {
                if (walking) {
                    game.StopSound("footsteps");
                };
                walking = false;
            }

            // A VelocityChange of target minus current sets the whole rigidbody velocity, vertical
            // part included, to the target on each step.
            rb.AddForce(velocity - rb.velocity, ForceMode.VelocityChange);
            transform.Rotate(0, mouseX * mouseSensitivity, 0);
            Transform cam = transform.Find("Camera");
            cam.Rotate(-mouseY * mouseSensitivity, 0, 0);

            // Euler x is reported in 0 to 360. Values from 180 to 300 snap to 300 and values from
            // 60 to 180 snap to 60, which keeps the pitch within 60 degrees up or down.
            if (cam.eulerAngles.x < 300 && cam.eulerAngles.x >= 180) {
                cam.rotation = Quaternion.Euler(300, cam.eulerAngles.y, cam.eulerAngles.z);
            }
            if (cam.eulerAngles.x < 180 && cam.eulerAngles.x > 60) {
                cam.rotation = Quaternion.Euler(60, cam.eulerAngles.y, cam.eulerAngles.z);
            }
        }
    }
    private void OnTriggerEnter(Collider other) {
        if (other.name == "Trigger") {
            // Entering a collider named Trigger makes its parent Blob start moving.
            other.transform.parent.GetComponent<Blob>().moving = true;
        }
        if (other.name == "Lantern") {
            game.PlaySound("heal");
        }
    }
    private void OnTriggerExit(Collider other) {
        if (other.name == "Lantern") {
            game.StopSound("heal");
        }
    }
    private void OnTriggerStay(Collider other) {
        switch (other.name) {
            case "Lantern":
                // This runs on each physics step of overlap; the Slider clamps the value to its 0
                // to 100 range.
                health.value += healRate;
                break;
            case "Blood":
                health.value -= healRate * 3;
                break;
        }
    }
    public void ChangeSens(float sens) {
        print($"changed sens to {sens}");
        mouseSensitivity = sens;
    }
}
