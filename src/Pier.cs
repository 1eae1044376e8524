/*
 * Watches for the player standing inside this pier's trigger while facing a yaw window set
 * relative to the pier. Once both have held for 10 seconds, magicHand appears and slides forward
 * over the next 10 seconds. Leaving the trigger or turning away resets the timer. Start finds the
 * player, hides the hand and computes the window's bounds.
 */
using UnityEngine;

public class Pier : MonoBehaviour
{
    public GameObject magicHand;
    float stayedTime = 0;
    bool playerInPosition;
    GameObject player;
    float minAngle;
    float maxAngle;
    void Start()
    {
        player = FindObjectOfType<Munu>().gameObject;     
        magicHand.SetActive(false);           
        var targetAngle = transform.rotation.eulerAngles.y;
        // Angles are folded into the 0 to 360 range; the player counts as facing when their yaw
        // lies between 45 and 135 degrees past the pier's, a range that may wrap past 360.
        minAngle = (targetAngle < 315) ? targetAngle + 45 : targetAngle - 315;
        maxAngle = (targetAngle < 225) ? targetAngle + 135 : targetAngle - 225;
    }    
    void FixedUpdate()
    {
        // Look for player
        var playerAngle = player.transform.rotation.eulerAngles.y;
        // A pier at yaw 300 gives min 345 and max 75. That window wraps, so any yaw above 345 or
        // below 75 counts. A pier at yaw 100 gives the plain range 145 to 235.
        var inSight = minAngle < maxAngle ? playerAngle > minAngle && playerAngle < maxAngle : playerAngle > minAngle || playerAngle < maxAngle;        
        if(playerInPosition && inSight){
            // Inside FixedUpdate, Time.deltaTime returns the fixed step.
            stayedTime += Time.deltaTime;            
            // After 20 seconds RaiseHand is no longer called, so the hand stays at its last pose
            // near (61,0,1).
            if(stayedTime > 10 && stayedTime < 20){                        
                // Raise hand
                RaiseHand();
            }
        }else{
            stayedTime = 0;
        }
    }
    void OnTriggerEnter(Collider other)
    {
        // Only Player-layer colliders not named InteractArea count, so that object does not change
        // the state.
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Player")) && other.gameObject.name != "InteractArea")
        {
            stayedTime = 0;
            playerInPosition = true;                      
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Player")) && other.gameObject.name != "InteractArea")
        {   
            stayedTime = 0;         
            playerInPosition = false;
        }
    }
    void RaiseHand()
    {
        magicHand.SetActive(true);
        // At 15 seconds the factor is 0.5, putting the hand at (61,0,-4.5).
        magicHand.transform.localPosition = Vector3.Lerp(new Vector3(61,0,-10), new Vector3(61,0,1), (stayedTime - 10)/10);
    }
}
