/*
 * Places pillars around the puzzle centre and, while the main camera is within 50 units, tests on
 * each physics step whether the camera stands at the AlignPosition child looking toward the
 * centre. Place must run first, because it caches the camera, the Reward child and the align
 * point; until then FixedUpdate returns early.
 */
using UnityEngine;

public class AlignPuzzle : Waypoint
{
    public GameObject pillar;
    public AudioSource rewardSound;

    /// <summary>
    /// Sized by the static pillarAmount (25), but the 4×4 placement loop fills at most 16 slots,
    /// from the front.
    /// </summary>
    private Transform[] pillars = new Transform[pillarAmount];
    private Transform cam;
    static int pillarAmount = 25;
    static int minActiveDistance = 50;
    private GameObject reward;
    private Vector3 alignPosition;

    void Start()
    {
        Place();
    }
    void volumeChanged()
    {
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
        checkSolved();
    }

    public override void Place()
    {
        cam = Camera.main.transform;
        reward = transform.Find("Reward").gameObject;
        alignPosition = transform.Find("AlignPosition").position;
        int i = 0;
        for (int x = -2; x < 2; x++)
        {
            for (int z = -2; z < 2; z++)
            {
                // The grid step is 10 units and the ±0.4 jitter scales to ±4. For example, x=-2,
                // z=-2 lands near (-20, 0, -20), about 28 units out, so the distance test below
                // drops such corner cells.
                Vector3 pos = transform.position + new Vector3(x + Random.Range(-0.4f, 0.4f), 0, z + Random.Range(-0.4f, 0.4f)) * 10;
                if (Vector3.Distance(transform.position, pos) > 20)
                {
                    continue;
                }
                Transform pil = Instantiate(pillar, pos, Quaternion.identity, transform).transform;
                pil.localScale = new Vector3(3, 10, 3);
                pillars[i++]                         = pil;
            }
        }
    }

    void checkSolved()
    {
        // Solved when the camera is within 5 units of alignPosition and looks within 5 degrees of
        // the direction toward the puzzle centre; the reward shows and sounds once.
        bool hit = Vector3.Distance(alignPosition, cam.position) < 5;
        print("align dir" + (transform.position - alignPosition));
        print("cam" + cam.forward);
        print("angle" + Vector3.Angle(transform.position - alignPosition, cam.forward));
        bool aligned = Vector3.Angle(transform.position - alignPosition, cam.forward) < 5;
        if (hit && aligned && !reward.activeSelf)
        {
            reward.SetActive(true);
            rewardSound.Play();
        }
    }
}
