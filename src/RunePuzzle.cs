/*
 * Sets up a rune-matching puzzle: three rune rocks across the map each show a distinct symbol, and
 * one pressure plate per loaded symbol rings the waypoint. Plate i shows rune i, so plate indices
 * compare directly with the solution's rune indices. When three plates are down, Activate checks
 * them; a match shows the reward, and otherwise all plates are released.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RunePuzzle : Waypoint
{
    public AudioSource rewardSound;

    private GameObject reward;
    int[] solution = new int[3];
    PressurePlate[] plates;
    Sprite[] runes;
    void volumeChanged()
    {
        rewardSound.volume = game.settings.soundVol;
    }

    public override void Place()
    {
        game.volumeChanged.AddListener(() =>
        { volumeChanged(); });
        reward = transform.Find("Reward").gameObject;
        runes = Resources.LoadAll<Sprite>("Symbols");
        plates = new PressurePlate[runes.Length];
        int r;
        for (int i = 0; i < 3; i++)
        {
            // Draws any grid vertex; one below sandLevel is redrawn by undoing the loop increment.
            r = Random.Range(0, m.Res * m.Res);
            if (m.verts[r].y < m.sandLevel)
            {
                i--;
                continue;
            }
            Transform runeRock = bGen.Spawn(PStructure.RUNEROCK, r, Vector3.one);

            do
            {
                solution[i] = Random.Range(0, runes.Length);
            } while (runes.Length >= 3 && System.Array.IndexOf(solution, solution[i], 0, i) >= 0);
            runeRock.Rotate(Vector3.up, Random.Range(0, 360));
            runeRock.GetChild(0).GetComponent<Image>().sprite = runes[solution[i]];
        }
        for (int i = 0; i < runes.Length; i++)
        {
            float angle = i * Mathf.PI * 2f / runes.Length;
            // Random.Range(1, 4) yields 1 to 3, so each plate sits 8, 16 or 24 units out.
            int size = Random.Range(1, 4) * 8;
            float x = m.verts[index].x + size * Mathf.Cos(angle);
            float z = m.verts[index].z + size * Mathf.Sin(angle);
            r = m.getIndex(x, z);
            Transform runePlate = bGen.Spawn(PStructure.RUNEPLATE, r, Vector3.one);
            runePlate.LookAt(new Vector3(m.verts[index].x, runePlate.position.y, m.verts[index].z));
            plates[i] = runePlate.GetChild(0).GetComponent<PressurePlate>();
            plates[i].transform.GetChild(0).GetComponent<Image>().sprite = runes[i];
            plates[i].puzzle = this;
        }
    }

    public void Activate()
    {
        int[] pressed = new int[3];
        int n = 0;
        for (int i = 0; i < runes.Length; i++)
        {
            // Scanning in index order keeps the first three pressed plates, and the check waits
            // until three are down.
            if (plates[i].pressed && n < 3)
            {
                pressed[n++] = i;
            }
        }
        if (n >= 3)
        {
            checkSolution(pressed);
        }
    }

    private void checkSolution(int[] pressed)
    {
        bool win = true;
        for (int i = 0; i < 3; i++)
        {
            // Order does not matter: with solution {4, 1, 7}, plates 1, 4 and 7 win, while 1, 2
            // and 4 fail because 2 is absent.
            if (!solution.Contains(pressed[i]))
            {
                win = false;
            }
        }
        if (win)
        {
            reward.SetActive(true);
            rewardSound.Play();
        }
        else
        {
            for (int i = 0; i < runes.Length; i++)
            {
                plates[i].ReleaseDelayed();
            }
        }
    }
}
