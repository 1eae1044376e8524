/*
 * Shared combat and equipment logic for Munu and the enemies. Attack, HeavyAttack, Parry, Swap and
 * Drop check or clear movingAllowed and schedule their follow-ups with Invoke, so hit checks,
 * weapon swaps and the return through EnterMovingState come after fixed delays. Weapons are
 * children of the hand and back slot transforms. Equipping, swapping and dropping reparent them
 * and write the animator's WeaponType float, which setHands reads to set the hand flags. Damage
 * flows from CheckSwingHit through TransferDamage to each target's Hit.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;
using Stopwatch = System.Diagnostics.Stopwatch;
using Debug = UnityEngine.Debug;

public class Character : Hittable
{
    public float jumpHeight = 10;
    public float airSpeedMulti = 0.3f;
    public float sprintSpeed = 15;
    public float moveSpeed = 10;
    public float gravity = 2;
    public float chainAttackTolerance = 0.5f;
    public bool movingAllowed = true;

    public Slider health;
    public Animator animator;
    public CharacterController character;
    public Vector3 moveVector;
    public float parryCooldown;
    public Transform rHandSlot;
    public Transform lHandSlot;
    public Transform backSlot;
    public Interactable interactable;
    public bool parrying;
    public int attackState = 0;
    public bool walking = false;
    public bool aiming = false;
    public GameObject arrow;
    public Rig headRig;
    public Rig aimRig;
    public TwoBoneIKConstraint bowArmIK;
    public TwoBoneIKConstraint spearArmIK;
    public TwoBoneIKConstraint claymoreArmIK;
    public SoundSource sound;
    public Hittable[] hittables;
    public GameStatus game;
    /// <summary>
    /// Time since the last light swing started; Attack compares it with the weapon's attack time to
    /// decide whether a chained swing is allowed.
    /// </summary>
    Stopwatch attackTimer = new Stopwatch();
    public float heavyMultiplier = 1;

    /// <summary>
    /// Must run before anything that uses game or sound, since volume and damage scaling read
    /// GameStatus settings and save data.
    /// </summary>
    public virtual void Init()
    {
        game = FindObjectOfType<GameStatus>();
        sound = GetComponent<SoundSource>();
        sound.ChangeVolume(game.settings.soundVol);
    }

    public void Attack()
    {
        Weapon weapon = rHandSlot.GetComponentInChildren<Weapon>();

        if (!weapon || weapon.type == WeaponType.ARROW)
            return;

        // Example: with an attack time of 1 s and a tolerance of 0.5, a follow-up counts only
        // between 0.5 s and 1 s after the previous swing started. At 1 s, EnterMovingState resets
        // attackState to 0.
        float elapsedS = attackTimer.ElapsedMilliseconds / 1000f;
        print(elapsedS + " " + (weapon.getAttackTime() - chainAttackTolerance));

        // A first swing needs movingAllowed; swings two and three chain only near the end of the
        // previous one, before it ends, so at most three are chained.
        if ((attackState == 0 && movingAllowed) || (attackState > 0 && attackState < 3 && elapsedS > weapon.getAttackTime() - chainAttackTolerance && elapsedS < weapon.getAttackTime()))
        {
            movingAllowed = false;
            attackState++;
            heavyMultiplier = 1;
            attackTimer.Restart();
            animator.SetTrigger("Attack");
            // Animator speed is inversely proportional to attack time: 0.5 s gives 1.0, and 2 s
            // gives 0.25.
            animator.SetFloat("AttackTime", 0.5f / weapon.getAttackTime());
            print("attack " + attackState);
            // Removing the previous swing's pending EnterMovingState stops it from freeing
            // movement partway through the chained swing.
            CancelInvoke("EnterMovingState");
            Invoke("CheckSwingHit", weapon.chargeTime);
            Invoke("EnterMovingState", weapon.getAttackTime());
        }
    }

    public void HeavyAttack()
    {
        Weapon weapon = rHandSlot.GetComponentInChildren<Weapon>();

        // A heavy attack needs movingAllowed, is refused while aiming, never chains, and leaves
        // the chain stopwatch alone.
        if (!movingAllowed || !weapon || weapon.type == WeaponType.ARROW || aiming)
            return;

        movingAllowed = false;
        animator.SetTrigger("Attack");
        attackState++;
        heavyMultiplier = weapon.heavyTime;
        float heavyAttackTime = weapon.getHeavyAttackTime();
        Invoke("CheckSwingHit", weapon.chargeTime);
        Invoke("EnterMovingState", heavyAttackTime);
    }

    public void TransferDamage(Hittable hit, int damage)
    {
        // Example: damage 10 at difficulty 2 makes an enemy deal 20 while Munu deals 5, and the
        // result is rounded before Hit.
        float dmg = damage * game.save.difficulty;

        if (this is Munu)
            dmg = damage / game.save.difficulty;

        hit.Hit(Mathf.RoundToInt(dmg));
    }

    void CheckSwingHit()
    {
        Weapon weapon = rHandSlot.GetComponentInChildren<Weapon>();
        int dmg = weapon.damage;

        // A target is hit when it is within the weapon's reach and less than 50 degrees off this
        // character's forward direction, so one swing can damage several targets. For Munu the
        // distance is measured from its parent, and player-layer targets are measured at their
        // parent.
        for (int i = 0; i < hittables.Length; i++)
        {
            Vector3 start = transform.position;
            Vector3 goal = hittables[i].transform.position;

            if (this is Munu)
                start = transform.parent.position;

            if (hittables[i].gameObject.layer.Equals(LayerMask.NameToLayer("Player")))
                goal = hittables[i].transform.parent.position;

            Vector3 diff = goal - start;
            float ang = Vector3.Angle(transform.forward, diff);
            int cone = 50;

            if (Vector3.Distance(start, goal) < weapon.reach && ang < cone)
            {
                TransferDamage(hittables[i], dmg);
            }
        }
    }

    public void Parry()
    {
        animator.SetTrigger("Parry");
        parrying = true;
        parryCooldown = 1;
        // The window is 0.2 s, or 0.5 s with a shield in the left hand; Hit ignores damage until
        // StopParry runs.
        float parryTime = 0.2f;
        Weapon weaponInLeftHand = lHandSlot.GetComponentInChildren<Weapon>();

        if (weaponInLeftHand != null && weaponInLeftHand.type == WeaponType.SHIELD)
            parryTime = 0.5f;

        Invoke("StopParry", parryTime);
    }

    public void StartAiming()
    {
        if (!movingAllowed)
            return;

        UpdateAiming(true);

        Weapon left = lHandSlot.GetComponentInChildren<Weapon>();
        Weapon right = rHandSlot.GetComponentInChildren<Weapon>();

        if (left && left.type == WeaponType.BOW)
        {
            bowArmIK.weight = 1;
            left.Attack();
            CancelInvoke("Shoot");
            // Only one automatic shot is kept pending. It fires 5 s into the draw, and Shoot does
            // nothing if aiming has already stopped.
            Invoke("Shoot", 5f);
            left.GetComponent<Animator>().SetBool("Drawn", true);

            if (right == null)
                Invoke("SpawnArrow", 0.5f);
        }

        spearArmIK.weight = 0;
        claymoreArmIK.weight = 0;
        aimRig.weight = 1;

        if (right)
            right.transform.rotation = Quaternion.LookRotation(rHandSlot.parent.up);
    }

    public virtual void Shoot()
    {
        if (!movingAllowed || !aiming)
            return;

        Weapon right = rHandSlot.GetComponentInChildren<Weapon>();

        // Only arrows can be shot unless the save enables throwing other weapons.
        if (right == null || (right.type != WeaponType.ARROW && !game.save.throwWeapon))
            return;

        // DropWeapon detaches the right-hand weapon first, so it is free of the hand when Launch
        // runs.
        DropWeapon();
        right.Launch(this);
        animator.SetTrigger("Shoot");

        StopAiming();
    }

    public void StopAiming()
    {
        Weapon left = lHandSlot.GetComponentInChildren<Weapon>();
        UpdateAiming(false);
        aimRig.weight = 0;
        bowArmIK.weight = 0;

        if (left != null && left.type == WeaponType.BOW)
        {
            left.StopAttack();
            left.GetComponent<Animator>().SetBool("Drawn", false);
        }

        // Turns the spear, hammer or claymore arm IK back on and resets the weapon's local
        // rotation, undoing StartAiming.
        Weapon right = rHandSlot.GetComponentInChildren<Weapon>();

        if (right)
        {
            WeaponType type = right.type;

            if (type == WeaponType.SPEAR || type == WeaponType.HAMMER)
                spearArmIK.weight = 1;

            if (type == WeaponType.CLAYMORE)
                claymoreArmIK.weight = 1;

            right.transform.localEulerAngles = Vector3.zero;
        }
    }

    public virtual void UpdateAiming(bool aiming)
    {
        this.aiming = aiming;
        animator.SetBool("Aiming", aiming);
    }

    void SpawnArrow()
    {
        Weapon newWeapon = Instantiate(arrow, rHandSlot.position, rHandSlot.parent.rotation, rHandSlot).GetComponent<Weapon>();
        newWeapon.transform.localScale /= 2;
        newWeapon.Interact(transform);
        newWeapon.transform.rotation = Quaternion.LookRotation(rHandSlot.parent.up);
    }

    public void StopParry()
    {
        parrying = false;
        parryCooldown = 1;
        EnterMovingState();
    }

    public override void Hit(int damage)
    {
        // Hits on a dead character are ignored, and a parry cancels the whole hit.
        if (health.value > 0)
        {
            if (!parrying)
            {
                print("nooooo");
                movingAllowed = false;
                health.value -= damage;

                if (health.value <= 0)
                {
                    Die();
                }
                else
                {
                    animator.SetTrigger("Impact");
                    float exitTime = 0.5f;
                    // Replaces any pending return to movement, such as the end of a swing, so the
                    // stun lasts 0.5 s from this hit.
                    CancelInvoke("EnterMovingState");
                    Invoke("EnterMovingState", exitTime);
                }
            }
            else
            {
                print("parried");
            }
        }
    }

    public void Die()
    {
        movingAllowed = false;
        // Cancelling every Invoke keeps queued hit checks, shots, swaps and recoveries from acting
        // on the dead character.
        CancelInvoke();
        health.value = 0;
        health.gameObject.SetActive(false);
        animator.SetBool("Dead", true);
        // Each call detaches one weapon, taking the right hand first, so two calls can clear both
        // hands.
        DropWeaponAndEnablePhysics();
        DropWeaponAndEnablePhysics();
    }

    public void Swap()
    {
        if (!movingAllowed)
            return;

        animator.SetTrigger("Swap");
        // workaround magic number for animator speed
        Invoke("SwapWeapons", 1.267f);
    }

    public void Drop()
    {
        if (!movingAllowed)
            return;

        Invoke("DropWeaponAndEnablePhysics", 0.3f);
    }

    public void EnterMovingState()
    {
        movingAllowed = true;
        attackState = 0;
    }

    public void SwapWeapons()
    {
        Transform right = rHandSlot.childCount > 0 ? rHandSlot.GetChild(0) : null;
        // Both children are read before the right weapon moves to the back, so left still refers
        // to the item that was already there.
        Transform left = backSlot.childCount > 0 ? backSlot.GetChild(0) : null;

        if (right)
        {
            spearArmIK.weight = 0;
            claymoreArmIK.weight = 0;
            right.parent = backSlot;
            right.localPosition = Vector3.zero;
            right.rotation = backSlot.rotation;
        }

        if (left)
            EquipWeapon(left.GetComponent<Weapon>());
        else
            animator.SetFloat("WeaponType", 0);

        setHands();
    }

    public void PickUpWeapon()
    {
        Weapon weapon = interactable as Weapon;

        if (weapon != null)
        {
            EquipWeapon(weapon);
        }
    }

    public void EquipWeapon(Weapon weapon)
    {
        animator.SetFloat("WeaponType", (float) weapon.type);
        setHands();
        Transform hand = rHandSlot;

        // Bows and shields go to the left hand, and every other type goes to the right.
        if (weapon.type == WeaponType.BOW || weapon.type == WeaponType.SHIELD)
            hand = lHandSlot;

        if (weapon.type == WeaponType.SPEAR || weapon.type == WeaponType.HAMMER)
            spearArmIK.weight = 1;

        if (weapon.type == WeaponType.CLAYMORE)
            claymoreArmIK.weight = 1;

        weapon.transform.parent = hand;
        weapon.transform.localPosition = Vector3.zero;
        weapon.transform.rotation = hand.rotation;
    }

    void DropWeaponAndEnablePhysics()
    {
        Transform right = rHandSlot.childCount > 0 ? rHandSlot.GetChild(0) : null;
        Transform left = lHandSlot.childCount > 0 ? lHandSlot.GetChild(0) : null;
        Transform child = right != null ? right : left;

        if (child == null)
            return;

        DropWeapon();
        child.GetComponent<Weapon>().Drop();
    }

    void DropWeapon()
    {
        Transform right = rHandSlot.childCount > 0 ? rHandSlot.GetChild(0) : null;
        Transform left = lHandSlot.childCount > 0 ? lHandSlot.GetChild(0) : null;
        Transform child = right != null ? right : left;

        if (child == null)
            return;

        WeaponType type = child.GetComponent<Weapon>().type;

        if (type == WeaponType.SPEAR || type == WeaponType.HAMMER)
            spearArmIK.weight = 0;

        if (type == WeaponType.CLAYMORE)
            claymoreArmIK.weight = 0;

        child.parent = GameObject.Find("Vegetation").transform;

        // If a weapon still sits in the left hand, its type becomes WeaponType; otherwise
        // WeaponType is set to 0.
        if (left != null && left.parent == lHandSlot)
            animator.SetFloat("WeaponType", (float)left.GetComponent<Weapon>().type);
        else
            animator.SetFloat("WeaponType", 0);

        setHands();
        print(transform.parent.name + "droppped weapon");
    }

    public void setHands()
    {
        // Truncates the animator float to recover the type. RHand is set unless the type is BOW,
        // SHIELD or NONE, and LHand unless it is ONEHANDED, ARROW or NONE.
        WeaponType weaponType = (WeaponType) (int) animator.GetFloat("WeaponType");
        animator.SetBool("RHand", weaponType != WeaponType.BOW && weaponType != WeaponType.SHIELD && weaponType != WeaponType.NONE);
        animator.SetBool("LHand", weaponType != WeaponType.ONEHANDED && weaponType != WeaponType.ARROW && weaponType != WeaponType.NONE);
    }
}
