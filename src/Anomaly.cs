/*
 * Seven pedestals ring the centre at radius 15, and an anomaly object hops between them. On each
 * physics step near the camera, the code records which pedestals lie within 70 degrees of the view
 * direction; when the anomaly's pedestal leaves that cone, LostView moves it to a pedestal the
 * player is not looking at. Landing on an unvisited pedestal turns it black and spawns a puddle,
 * and once all seven are marked the reward appears. Place must run before FixedUpdate does
 * anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class Anomaly : Waypoint
{
    public GameObject pedestal;
    public GameObject puddle;
    public Material blackMat;
    public AudioSource backgroundSound;
    public AudioSource newSound;
    public AudioSource oldSound;
    public AudioSource rewardSound;


    private Vector3[] positions = new Vector3[pedestalAmount];
    private Transform[] pedestals = new Transform[pedestalAmount];
    /// <summary>
    /// Holds each pedestal's state from the last physics step; comparing it with the new angle
    /// catches the moment the current pedestal leaves the view cone, so LostView fires once per
    /// exit.
    /// </summary>
    private bool[] inView = new bool[pedestalAmount];
    private bool[] activated = new bool[pedestalAmount];
    static int pedestalAmount = 7;
    static int minActiveDistance = 50;
    static int fovAngle = 70;
    private Transform cam;
    private GameObject anomaly;
    private GameObject reward;
    private int currentPos;

    void volumeChanged()
    {
        backgroundSound.volume = game.settings.soundVol;
        newSound.volume = game.settings.soundVol;
        oldSound.volume = game.settings.soundVol;
        rewardSound.volume = game.settings.soundVol;
    }

    void FixedUpdate()
    {
        if (cam == null)
        {
            return;
        }
        if (Vector3.Distance(transform.position, cam.position) > minActiveDistance)
        {
            return;
        }
        for (int i = 0; i < pedestalAmount; i++)
        {
            // Aimed at the pedestal base on the ground, not at the anomaly raised 3 units above
            // it.
            Vector3 dir = transform.position + positions[i] - cam.position;
            if (Vector3.Angle(cam.forward, dir) <= fovAngle)
            {
                inView[i] = true;
            }
            else
            {
                if (i == currentPos && inView[i])
                {
                    LostView();
                }
                inView[i] = false;
            }
        }
    }


    public override void Place()
    {
        game.volumeChanged.AddListener(() =>
        { volumeChanged(); });
        cam = Camera.main.transform;
        anomaly = transform.Find("Anomaly").gameObject;
        reward = transform.Find("Reward").gameObject;
        for (int i = 0; i < pedestalAmount; i++)
        {
            // For example, i = 2 gives 4π/7 (about 103 degrees), so that pedestal sits near (-3.3,
            // 0, 14.6) from the centre.
            float angle = Mathf.PI * 2 * i / pedestalAmount;
            positions[i] = new Vector3(15 * Mathf.Cos(angle), 0, 15 * Mathf.Sin(angle));
            pedestals[i] = Instantiate(pedestal, transform.position + positions[i], Quaternion.identity, transform).transform;
        }
        currentPos = Random.Range(0, pedestalAmount);
        Teleport();
    }

    void Teleport()
    {
        anomaly.transform.localPosition = positions[currentPos] + Vector3.up * 3;
        if (activated[currentPos])
        {
            oldSound.Play();
            return;
        }
        newSound.Play();
        Instantiate(puddle, transform.position + positions[currentPos], Quaternion.identity, transform);
        activated[currentPos] = true;
        pedestals[currentPos].GetComponent<Renderer>().sharedMaterial = blackMat;
        checkSolved();
    }

    void LostView()
    {
        // Hidden, already visited pedestals are preferred; only if none exist does the second pass
        // accept any hidden one, which can then only be unvisited. If every other pedestal is in
        // view, the anomaly stays where it is.
        List<int> keys = new List<int>();
        for (int i = 0; i < pedestalAmount; i++)
        {
            if (!inView[i] && i != currentPos && activated[i])
            {
                keys.Add(i);
            }
        }
        if (keys.Count == 0)
        {
            for (int i = 0; i < pedestalAmount; i++)
            {
                if (!inView[i] && i != currentPos)
                {
                    keys.Add(i);
                }
            }
        }
        if (keys.Count > 0)
        {
            currentPos = keys[Random.Range(0, keys.Count)];
            Teleport();
        }
    }

    void checkSolved()
    {
        // This runs only from the unvisited branch of Teleport, so after the seventh mark every
        // later hop plays oldSound and the reward fires once.
        bool solved = true;
        for (int i = 0; i < pedestalAmount; i++)
        {
            if (!activated[i])
            {
                solved = false;
            }
        }
        if (solved)
        {
            reward.SetActive(true);
            rewardSound.Play();
        }
    }
}
