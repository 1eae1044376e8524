/*
 * Holds two static tables of waypoint sequences, where each inner array lists PWaypoint values in
 * order: Demo has three rows and Game has five. Row 0 starts with TUTORIAL and every later row
 * starts with PORTAL.
 */
using UnityEngine;
public class Flows
{
    public static PWaypoint[][] Demo =
    {
        new PWaypoint[] {PWaypoint.TUTORIAL, PWaypoint.PORTAL},
        new PWaypoint[] {PWaypoint.PORTAL, PWaypoint.TROKAR},
        new PWaypoint[] {PWaypoint.PORTAL,PWaypoint.VILLAGE, PWaypoint.PUZZLE_ANOMALY, PWaypoint.PUZZLE_RUNE, PWaypoint.CASTLE}
    };

    /// <summary>
    /// The first two rows match Demo.
    /// </summary>
    public static PWaypoint[][] Game =
    {
        new PWaypoint[] {PWaypoint.TUTORIAL, PWaypoint.PORTAL},
        new PWaypoint[] {PWaypoint.PORTAL, PWaypoint.TROKAR},
        new PWaypoint[] {PWaypoint.PORTAL,PWaypoint.VILLAGE, PWaypoint.VILLAGE, PWaypoint.PUZZLE_RUNE, PWaypoint.BOSS_DREYGOR},
        new PWaypoint[] {PWaypoint.PORTAL,PWaypoint.VILLAGE, PWaypoint.VILLAGE, PWaypoint.PUZZLE_ANOMALY, PWaypoint.CASTLE},
        new PWaypoint[] {PWaypoint.PORTAL,PWaypoint.VILLAGE, PWaypoint.VILLAGE, PWaypoint.PUZZLE_RUNE, PWaypoint.BOSS_REMJA, PWaypoint.CASTLE}
    };
}
