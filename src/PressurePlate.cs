/*
 * Floor plate that presses when any collider other than InteractArea enters its trigger. A press
 * lowers the plate, plays the down sound and activates its RunePuzzle. Release raises it again,
 * either directly or one second after ReleaseDelayed. Sound volumes follow the settings whenever
 * GameStatus raises volumeChanged.
 */
using UnityEngine;

public class PressurePlate : MonoBehaviour {

    public bool pressed;
    
    public RunePuzzle puzzle;

    GameStatus game;

    public AudioSource up;
    public AudioSource down;

    void Start() {
        game = FindObjectOfType<GameStatus>();
        game.volumeChanged.AddListener(() => volumeChanged());

    }

    void volumeChanged() {
        up.volume = game.settings.soundVol;
        down.volume = game.settings.soundVol;
    }

    public void Press() {
        // This guard makes repeated entries activate the puzzle only once until Release clears it.
        if (!pressed) {
            pressed = true;
            transform.localPosition = new Vector3(0, 0.05f, 0);
            down.Play();
            puzzle.Activate();
        }
    }

    public void ReleaseDelayed() {
        Invoke("Release", 1f);
    }

    public void Release() {
        up.Play();
        pressed = false;
        transform.localPosition = new Vector3(0, 0.2f, 0);
    }

    public void Activate() {
        puzzle.Activate();
    }

    private void OnTriggerEnter(Collider other) {
        if(other.name == "InteractArea") {
            return;
        }
        Press();
    }
}
