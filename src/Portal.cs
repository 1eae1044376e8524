/*
 * Place caches the hidden Portal child, and open shows it and enables the trigger. When an object
 * rooted at Munu enters, the game advances a level and the portal hides, so the trigger fires
 * once.
 */
using UnityEngine;
using TMPro;

public class Portal : Waypoint
{
    private GameObject portal;

    public override void Place()
    {
        portal = transform.Find("Portal").gameObject;
    }

    public void open()
    {
        portal.SetActive(true);
        GetComponent<BoxCollider>().enabled = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (portal.activeSelf && other.transform.root.name == "Munu")
        {
            game.nextLevel();
            portal.SetActive(false);
        }
    }
}
