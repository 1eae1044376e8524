/*
 * Lets an interactor pick this object up, parent it, and pin it each frame to the carrier's
 * InteractArea child and rotation until the same interactor drops it.
 */
using UnityEngine;

public class Carriable : Interactable
{
    Transform carrier;
    Rigidbody rb;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }
    void Update()
    {
        if (carrier != null)
        {
            transform.position = carrier.Find("InteractArea").position;
            transform.rotation = carrier.rotation;
        }
    }
    public override void Interact(Transform interactor)
    {
        // A different interactor takes the object over rather than dropping it.
        if (interactor == carrier)
        {
            carrier = null;
            transform.parent = null;
            return;
        }
        carrier = interactor;
        transform.parent = interactor;
    }
}
