/*
 * Waypoint subclass holding an entered flag and three intro lines.
 */
using UnityEngine;
using TMPro;

public class TrokarWP : Waypoint
{
    private bool entered;
    private string[] intro = {
    "Wake up!", "Come to me!", "asdf"};
}
