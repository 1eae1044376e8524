/*
 * Maps an enum value to a prefab: the enum's type selects the array and its numeric value selects
 * the slot, so each array's order must match its enum's order.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class PrefabManager : MonoBehaviour
{
    public GameObject[] plants;

    public GameObject[] structures;

    public GameObject[] waypoints;

    public GameObject[] enemies;

    public GameObject[] weapons;

    public GameObject get(Enum prefab)
    {
        int index = Convert.ToInt32(prefab);
        if (prefab is PPlant)
        {
            return plants[index];
        }
        if (prefab is PStructure)
        {
            return structures[index];
        }
        if (prefab is PWaypoint)
        {
            return waypoints[index];
        }
        if (prefab is PEnemy)
        {
            return enemies[index];
        }
        if (prefab is PWeapon)
        {
            return weapons[index];
        }
        // Reached only for an enum type outside the five handled, in which case callers get null.
        Debug.LogError("Invalid Prefab Index");
        return null;
    }
}
