/*
 * Drives the player character: input callbacks store stick, button and toggle state, Update turns
 * the camera pivot from look input, and FixedUpdate turns that state into movement, aim raycasts,
 * healing and water damage. Weapons, upgrades, health and herbs persist through game.save: Init
 * rebuilds the bars and weapon slots from it, and Save writes equipped weapons and bar values
 * back. Trigger callbacks track the current interactable and its prompt, and OnInteract then runs
 * the pickup as timed Invokes. Movement, attacks and interaction are gated by movingAllowed,
 * aiming, grounding and game.paused.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Animations.Rigging;
using TMPro;

public class Munu : Character
{
    /// <summary>
    /// Movement input as x for strafing and z for forward; OnMove writes it and FixedUpdate reads
    /// it.
    /// </summary>
    Vector3 input;
    float stamina;
    /// <summary>
    /// Amount moved from herbs to health on each physics step while the heal input is held.
    /// </summary>
    private float healRate = 0.25f;
    public Slider herbs;
    private bool healing;
    private bool sprinting, dodging;
    private float smoothMove = 0.1f;
    /// <summary>
    /// rotation holds the latest look input as (pitch, yaw); LookLimits bounds the accumulated
    /// pitch in degrees, from -60 to 40.
    /// </summary>
    private Vector2 rotation, LookLimits = new(-60f, 40f);
    private float rotationX;
    /// <summary>
    /// Velocity passed to character.Move; it persists between steps so jumps and falling carry
    /// over.
    /// </summary>
    Vector3 velocity;
    /// <summary>
    /// Maximum health for each upgrade level, indexed by game.save.healthLevel.
    /// </summary>
    private int[] healthLevels = {10, 20, 30, 50, 80, 130, 200};
    /// <summary>
    /// Maximum herbs for each level; level 0 has a maximum of 0.
    /// </summary>
    private int[] herbsLevels = { 0, 50, 80, 130, 200};
    /// <summary>
    /// Counts down by one per physics step in Move; while above zero the grounded branch is
    /// skipped, so a jump's upward velocity is not overwritten.
    /// </summary>
    private int jumpTimer;
    /// <summary>
    /// Seconds left in the dodge cycle: OnDodge sets it to 5, the burst applies while it is above
    /// 4.75, and no new dodge starts until it reaches 0 or the player stops moving.
    /// </summary>
    private float dodgeTimer;
    public Transform crosshair;
    /// <summary>
    /// Lerp factor applied once per Update, so the camera shift to and from the aiming position
    /// depends on frame rate.
    /// </summary>
    private float aimTransitionSpeed = 0.01f;
    private Transform pivot, cam;
    private TextMeshProUGUI prompt;
    public GameObject quiver;
    public TwoBoneIKConstraint rhArmIK;
    public Transform rhTarget, target;
    Raven raven;
    private bool adsToggle;

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Locks the cursor for mouse look and finds the camera as the first child of Pivot. The bars
    /// are set up from the save before LoadWeapons rebuilds the slots.
    /// </summary>
    public override void Init()
    {
        base.Init();
        Cursor.lockState = CursorLockMode.Locked;
        pivot = character.transform.Find("Pivot");
        cam = pivot.GetChild(0);
        crosshair = game.transform.Find("Crosshair");
        prompt = game.transform.Find("Prompt").GetComponent<TextMeshProUGUI>();
        quiver.SetActive(game.save.quiver);
        SetHealthLevel();
        health.gameObject.SetActive(true);
        SetHerbsLevel();
        animator.SetBool("Dead", false);
        LoadWeapons();
        raven = FindObjectOfType<Raven>();
    }

    /// <summary>
    /// Each slot's weapon is identified by its first child's name with "(Clone)" removed and
    /// upper-cased, then parsed into PWeapon; e.g. "Sword(Clone)" becomes "SWORD". A name with no
    /// matching member leaves the field at the enum's default value.
    /// </summary>
    public void Save()
    {
        if (rHandSlot.childCount > 0)
            System.Enum.TryParse(rHandSlot.GetChild(0).name.Replace("(Clone)", "").ToUpper(), out game.save.rHandWeapon);
        else
            game.save.rHandWeapon = PWeapon.NONE;
        if (lHandSlot.childCount > 0)
            System.Enum.TryParse(lHandSlot.GetChild(0).name.Replace("(Clone)", "").ToUpper(), out game.save.lHandWeapon);
        else
            game.save.lHandWeapon = PWeapon.NONE;
        if (backSlot.childCount > 0)
            System.Enum.TryParse(backSlot.GetChild(0).name.Replace("(Clone)", "").ToUpper(), out game.save.backWeapon);
        else
            game.save.backWeapon = PWeapon.NONE;
        game.save.health = health.value;
        game.save.herbs = herbs.value;
        
    }

    /// <summary>
    /// Empties all three slots, then instantiates each saved weapon whose value is above zero,
    /// zeroes its local pose and calls Interact with this transform. Destroy takes effect at the
    /// end of the frame, so childCount checks in the same frame still count the old children.
    /// </summary>
    public void LoadWeapons()
    {
        // reset
        foreach (Transform child in rHandSlot)
            Destroy(child.gameObject);
        foreach (Transform child in lHandSlot)
            Destroy(child.gameObject);
        foreach (Transform child in backSlot)
            Destroy(child.gameObject);

        // equip weapons from save
        if (game.save.rHandWeapon > 0)
        {
            Weapon item = Instantiate(game.prefabs.get(game.save.rHandWeapon)).GetComponent<Weapon>();
            item.transform.SetParent(lHandSlot);
            item.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            item.Interact(transform);
            EquipWeapon(item);
        }
        if (game.save.lHandWeapon > 0)
        {
            Weapon item = Instantiate(game.prefabs.get(game.save.lHandWeapon)).GetComponent<Weapon>();
            item.transform.SetParent(lHandSlot);
            item.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            item.transform.localScale = Vector3.one / 2f;
            item.Interact(transform);
        }
        if (game.save.backWeapon > 0)
        {
            Weapon item = Instantiate(game.prefabs.get(game.save.backWeapon)).GetComponent<Weapon>();
            item.transform.SetParent(backSlot);
            item.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            item.transform.localScale = Vector3.one / 2f;
            item.Interact(transform);
        }
    }

    /// <summary>
    /// Look runs every frame. Pitch accumulates into rotationX and is clamped: with lookSens 0.5
    /// and a look.y of 4, rotationX drops by 2 degrees per frame until it reaches -60.
    /// </summary>
    void Update()
    {
        if (game.paused)
            return;
        rotationX += rotation.x * game.settings.lookSens;
        rotationX = Mathf.Clamp(rotationX, LookLimits.x, LookLimits.y);
        // While aiming, the pivot eases toward a point one unit to its right; otherwise it eases
        // back to the centre at height 1.5.
        if (aiming)
            pivot.localPosition = Vector3.Lerp(pivot.localPosition, new Vector3(0f, 1.5f, 0f) + pivot.right, aimTransitionSpeed);
        else
            pivot.localPosition = Vector3.Lerp(pivot.localPosition, new Vector3(0f, 1.5f, 0f), aimTransitionSpeed);
        pivot.localEulerAngles = new Vector3(rotationX, pivot.localEulerAngles.y, pivot.localEulerAngles.z);
        // Yaw orbits the pivot around the character, so the pivot's position and facing both
        // change.
        pivot.RotateAround(character.transform.position, Vector3.up, rotation.y * game.settings.lookSens);
    }

    void FixedUpdate()
    {
        if (healing)
            Heal();
        Vector3 horizontal = pivot.right;
        // Cross(right, up) is the pivot's flat forward direction, so input.z moves where the
        // camera faces and input.x strafes along its right, both on the ground plane.
        Vector3 targetVector = Vector3.Cross(horizontal, Vector3.up).normalized * input.z + horizontal * input.x;
        float speed = moveSpeed;
        if (character.isGrounded && sprinting)  // if grounded so that ongoing sprint doesnt immediately sprint upon touching ground
            speed = sprintSpeed;        // sprint
        // use of slerp allows for smooth direction changing
        moveVector = Vector3.Slerp(moveVector, targetVector * speed, smoothMove);
        // Residual motion below 0.1 snaps to zero, so Move's walking check turns false and
        // footsteps stop.
        if (moveVector.magnitude < 0.1f)
            moveVector = Vector3.zero;
        if (aiming)
        {
            // While aiming, the body yaw follows the camera.
            transform.parent.localEulerAngles = new Vector3(0f, pivot.localEulerAngles.y, 0f);

            // The raycast skips the Player, Interactable and Ignore Raycast layers, so the aim
            // point is the first other surface within 100 units of the camera.
            int layerMask = ~LayerMask.GetMask("Player", "Interactable", "Ignore Raycast");
            Vector3 origin = cam.position;

            RaycastHit hit;
            if (Physics.Raycast(origin, cam.forward, out hit, 100f, layerMask))
            {

                Debug.DrawRay(origin, cam.forward * hit.distance, Color.red);
                target.position = hit.point;
            }
            else
            {
                // With no hit, the aim target sits 100 units along the view plus 3 units up.
                target.position = origin + cam.forward * 100f + Vector3.up * 3f;
                Debug.DrawRay(origin, cam.forward * 100, Color.white);
            }
        }
        // apply the specified x and z velocity to player to move them
        parryCooldown -= Time.deltaTime;
        Move();
        CheckUnderWater();
    }

    // input
    public void OnMove(InputAction.CallbackContext ctx)
    {
        Vector2 move = ctx.ReadValue<Vector2>();
        input = new Vector3(move.x, 0f, move.y);
    }

    public void OnSprint(InputAction.CallbackContext ctx)
    {
        float sprint = ctx.ReadValue<float>();
        sprinting = sprint > 0.5f;
    }

    public void OnJump(InputAction.CallbackContext ctx)
    {
        if (ctx.performed)
        {
            if (!movingAllowed || aiming || game.paused)
                return;
            if (character.isGrounded && jumpTimer == 0)  // so you dont spam
            {
                jumpTimer = 50; // frames to wait until doing another jump
                // The jump keeps the current horizontal movement. A jumpTimer of 50 sends Move
                // into the air branch, which subtracts gravity from jumpHeight each step.
                velocity = new Vector3(moveVector.x, jumpHeight, moveVector.z); // go up
                animator.SetTrigger("Jump");
            }
        }
    }

    public void OnDodge(InputAction.CallbackContext ctx)
    {
        if (ctx.performed)
        {
            if (!movingAllowed || aiming || dodgeTimer > 0 || !game.save.dodge)
                return;
            animator.SetTrigger("Dodge");
            dodgeTimer = 5;
            dodging = true;
        }
    }

    public void OnLook(InputAction.CallbackContext ctx)
    {
        Vector2 look = ctx.ReadValue<Vector2>();
        rotation = new Vector2(-look.y, look.x);
    }

    /// <summary>
    /// The availability and grounding check also guards the release. With adsToggle off, a press
    /// starts aiming and a release stops it; with it on, each press flips the state. A release in
    /// mid-air does not stop aiming.
    /// </summary>
    public void OnAim(InputAction.CallbackContext ctx)
    {
        if (!AimingAvailable() || !character.isGrounded)
            return;

        if (ctx.performed)
        {
            if (adsToggle && aiming)
                StopAiming();
            else
                StartAiming();
        }

        if (ctx.canceled && !adsToggle)
            StopAiming();
    }

    public override void UpdateAiming(bool aiming)
    {
        base.UpdateAiming(aiming);
        crosshair?.gameObject.SetActive(aiming);
    }

    /// <summary>
    /// Pickup is a timed sequence. The right hand reaches for the item through the IK target, the
    /// weapon pickup and Interact run at 0.6 s, and the IK weight drops at 1 s. Trokar gets no
    /// reach animation. movingAllowed is false from the press, which halts Move and new
    /// interactions.
    /// </summary>
    public void OnInteract(InputAction.CallbackContext ctx)
    {
        if (!ctx.performed || interactable == null || !movingAllowed || game.paused || !CanPickup(interactable) || !character.isGrounded) return;
        prompt.text = "";
        movingAllowed = false;
        if (interactable is not Trokar)
        {
            rhTarget.position = interactable.transform.position;
            rhArmIK.weight = 1f;
            animator.SetTrigger("PickUp");
        }
        if (interactable is Weapon) Invoke("PickUpWeapon", 0.6f);
        Invoke("CallInteract", 0.6f);
        Invoke("EnterMovingState", 1f);
        Invoke("FinishPickup", 1f);
    }

    /// <summary>
    /// While aiming, only a left-hand bow whose isAttacking is set fires, and with the quiver
    /// aiming restarts at once. Otherwise a melee attack needs movingAllowed, or the fastStrike2 or
    /// fastStrike3 unlocks to chain at attackState 1 or 2.
    /// </summary>
    public void OnAttack(InputAction.CallbackContext ctx)
    {
        if (!ctx.performed || game.paused || !character.isGrounded) return;
        if (aiming)
        {
            Weapon weapon = lHandSlot.GetComponentInChildren<Weapon>();
            if (weapon != null && weapon.type == WeaponType.BOW && weapon.isAttacking ) // aiming with bow = shoot with bow
            {
                Shoot();
                if (game.save.quiver) StartAiming(); // immediately aim again for shotgunning
            }
        }
        else if (movingAllowed || (game.save.fastStrike2 && attackState == 1) || (game.save.fastStrike3 && attackState == 2))
        {
            FindHittables();
            Attack();
        }
    }

    /// <summary>
    /// Refreshes the hittable list before every heavy swing.
    /// </summary>
    public void OnHeavyAttack(InputAction.CallbackContext ctx)
    {
        if (ctx.performed)
        {
            FindHittables();
            HeavyAttack();
            
        }
    }

    public void OnParry(InputAction.CallbackContext ctx)
    {
        if (ctx.performed)
        {
            // The same input sends the raven while aiming and parries otherwise.
            if (aiming) SendRaven();
            else if (ParryAvailable()) Parry();
        }
    }

    public void OnSwap(InputAction.CallbackContext ctx)
    {
        if (ctx.performed && game.save.holster)
        {
            Swap();
        }
    }

    public void OnDrop(InputAction.CallbackContext ctx)
    {
        if (ctx.performed && !aiming)   // dropping while aiming would destroy the bow
        {

            Drop();
        }
    }

    
    /// <summary>
    /// Holding sets healing, and FixedUpdate then calls Heal on every physics step until release.
    /// </summary>
    public void OnHeal(InputAction.CallbackContext ctx)
    {
        if (ctx.started)
        {
            healing = true;
        }
        if (ctx.canceled)
        {
            healing = false;
        }
    }

    /// <summary>
    /// Stops once health is within healRate of the maximum, so it never overshoots: with a maximum
    /// of 10, healing stops once health passes 9.75. Empty herbs also stop it.
    /// </summary>
    private void Heal()
    {
        if (health.value < health.maxValue - healRate && herbs.value > 0)
        {
            herbs.value -= healRate;
            health.value += healRate;
        }
    }

    private void SendRaven()
    {
        if (!game.save.raven)
            return;
        print("sent raven");
        // Uses the aim target from the last aiming raycast in FixedUpdate.
        raven.SetGoal(target.position);
    }

    private void CallInteract()
    {
        // The interactable receives the parent transform, the same object Move rotates. Clearing
        // the reference lets the trigger callbacks pick a new one.
        interactable.Interact(transform.parent);
        interactable = null;
    }

    private void FindHittables()
    {
        // Scans the whole scene for Hittable objects on each attack and keeps all except Munu
        // instances in the inherited hittables array.
        List<Hittable> hittables = new List<Hittable>(FindObjectsOfType<Hittable>());
        for (int i = 0; i < hittables.Count; i++)
            if (hittables[i] is Munu)   // dont hit yourself
                hittables.Remove(hittables[i]);
        this.hittables = hittables.ToArray();
    }

    private bool CanPickup(Interactable item)
    {
        // Non-weapons can always be picked up. One-handed weapons and arrows need a free right
        // hand, bows and shields a free left hand, and any other weapon type needs both hands
        // free.
        if (item is not Weapon) return true;
        Weapon weapon = (Weapon) item;
        if (weapon.type == WeaponType.ONEHANDED || weapon.type == WeaponType.ARROW)
            return (rHandSlot.childCount == 0);
        if (weapon.type == WeaponType.BOW || weapon.type == WeaponType.SHIELD)
                return (lHandSlot.childCount == 0);         
        return (rHandSlot.childCount == 0 && lHandSlot.childCount == 0);
    }

    private void FinishPickup()
    {
        rhArmIK.weight = 0f;
    }

    private bool AimingAvailable()
    {
        // Aiming works with a left-hand bow plus a right-hand arrow or the quiver unlock, with a
        // right-hand weapon ordered below ARROW when throwing is unlocked, or with the raven
        // unlock alone.
        Weapon rWep = rHandSlot.GetComponentInChildren<Weapon>();
        Weapon lWep = lHandSlot.GetComponentInChildren<Weapon>();
        return (
            (lWep != null && lWep.type == WeaponType.BOW &&
                ((rWep != null && rWep.type == WeaponType.ARROW) || game.save.quiver)) ||
            (rWep != null && rWep.type < WeaponType.ARROW && game.save.throwWeapon) ||
            game.save.raven
        );
    }

    private bool ParryAvailable()
    {
        // Parrying needs the parry unlock and either a left-hand shield or a right-hand weapon
        // ordered below ARROW.
        Weapon rWep = rHandSlot.GetComponentInChildren<Weapon>();
        Weapon lWep = lHandSlot.GetComponentInChildren<Weapon>();
        return (game.save.parry &&
            (
                (lWep != null && lWep.type == WeaponType.SHIELD) ||
                (rWep != null && rWep.type < WeaponType.ARROW)
            ));
    }

    public void UpgradeHealth()
    {
        // The level wraps with modulo, so upgrading from the last level (200) returns to index 0
        // (10). Current health is stored first so SetHealthLevel restores it.
        game.save.healthLevel = (game.save.healthLevel + 1) % healthLevels.Length;
        game.save.health = health.value;
        SetHealthLevel();
    }

    public void SetHealthLevel()
    {
        health.maxValue = healthLevels[game.save.healthLevel];
        health.value = game.save.health;
        // The bar is three units wide per point of maximum; e.g. level 2 gives 30 and a bar 90
        // wide.
        health.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, health.maxValue * 3);
    }

    public void UpgradeHerbs()
    {
        game.save.herbsLevel = (game.save.herbsLevel + 1) % herbsLevels.Length;
        game.save.herbs = herbs.value;
        SetHerbsLevel();
    }

    public void SetHerbsLevel()
    {
        herbs.maxValue = herbsLevels[game.save.herbsLevel];
        herbs.value = game.save.herbs;
        herbs.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, herbs.maxValue * 3);
        // Level 0 has a maximum of 0, so the herbs bar stays hidden until the first upgrade.
        herbs.gameObject.SetActive(game.save.herbsLevel > 0);
    }

    public void UnlockQuiver()
    {
        quiver.SetActive(true);
    }

    private void Move()
    {
        // Skipping Move while locked or paused also freezes the jump and dodge timers.
        if (!movingAllowed || game.paused) return;
        moveVector = new Vector3(moveVector.x, 0f, moveVector.z);
        // Animator speed is horizontal speed as a fraction of sprintSpeed, eased 10% per step.
        animator.SetFloat("velocity", Mathf.Lerp(animator.GetFloat("velocity"), moveVector.magnitude / sprintSpeed, 0.1f));

        // handle rotation
        if (moveVector.magnitude > 0.01f)
        {
            if (!aiming)
                transform.parent.rotation = Quaternion.LookRotation(moveVector);
            if (!walking) sound.Play("footsteps");
            walking = true;
        }
        else
        {
            if (walking) sound.Stop("footsteps");
            walking = false;
            // Standing still ends the dodge cooldown early.
            dodgeTimer = 0;
        }
        if (character.isGrounded && jumpTimer == 0)
            velocity = new Vector3(moveVector.x, -5f, moveVector.z);
        else
            velocity = new Vector3(velocity.x * (1 - airSpeedMulti) + moveVector.x * airSpeedMulti, velocity.y - gravity, velocity.z * (1-airSpeedMulti) + moveVector.z * airSpeedMulti); // air control
        if (aiming)
        {
            // This also divides the vertical component.
            velocity /= 3; // slow down when aiming
            animator.SetFloat("vX", transform.InverseTransformDirection(moveVector).x);
        }
        // The burst replaces velocity at twice sprint speed for the first 0.25 s after OnDodge, as
        // the timer goes from 5 to 4.75, and only while moving.
        if (dodgeTimer > 4.75f && walking)
        {
            velocity = moveVector.normalized * sprintSpeed * 2; // dodge
            dodging = false;
        }
        if (dodgeTimer > 0)
            dodgeTimer -= Time.deltaTime;   // dodge cooldown
        if (jumpTimer > 0)
            jumpTimer--;    // jump cooldown
        character.Move(velocity * Time.deltaTime);
    }

    private void CheckUnderWater()
    {
        // Positions below height 16 count as under water.
        float diff = character.transform.position.y - 16;
        // Clearing the prompt every step also wipes any interaction prompt.
        if (prompt.text != "") prompt.text = "";
        if (diff < 0)
        {
            prompt.text = "The water does not feel well";
            // Damage per step scales with depth: 2 units below the line costs 0.1 health each
            // step.
            health.value += diff / 20;
            if (health.value <= 0)
                Die();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        string parentName = other.transform.parent != null ? other.transform.parent?.name : "";

        // Only Interactable-layer colliders count. Colliders named InteractArea are excluded, as
        // are those whose parent's name begins with Slot.
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Interactable")) && !other.name.Equals("InteractArea") && !parentName.StartsWith("Slot"))
        {
            // When a different item is touched, the previous one is un-hovered, so only one stays
            // highlighted.
            if (interactable && interactable != other.transform.GetComponent<Interactable>())
                interactable.Hover(false);
            if (!movingAllowed)
                return;
            interactable = other.transform.GetComponent<Interactable>();
            interactable.Hover(true);
            prompt.text = interactable.promptText;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving any Interactable-layer collider clears the current target, even if it is not the
        // collider being left.
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Interactable")) && interactable)
        {
            interactable.Hover(false);
            interactable = null;
            prompt.text = "";
        }
    }
}
