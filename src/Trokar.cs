/*
 * Character whose interaction opens dialogue through GameStatus. The first Interact starts the
 * introduction with branching options and unlocks the portal; every later Interact shows a short
 * reminder with only the farewell option. The game reference is found in Start, so Interact
 * depends on Start having run.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trokar : Interactable
{
    public GameStatus game;
    /// <summary>
    /// Set on the first interaction; once true, only GetGoingDialogue is shown.
    /// </summary>
    public bool dialogueStarted;
    string[] intro = { "Wake up!", "Come to me!", "asdf" };
    /// <summary>
    /// Shared farewell option, passed to munu2 in the introduction and offered alone later.
    /// </summary>
    DialogueOption bye = new("I will come back for you!", "", false, true);

    void Start()
    {
        game = FindObjectOfType<GameStatus>();
    }

    public override void Interact(Transform interactor)
    {
        if (!dialogueStarted)
        {
            dialogueStarted = true;
            StartTrokarDialogue();
            game.unlockPortal(); // portal back!
        }
        else
        {
            GetGoingDialogue();
        }
    }

    void StartTrokarDialogue()
    {
        DialogueOption munu2 = new("Why do you know my name?",
            "I was waiting for somebody to free me from these roots. The Tendrils control goes both ways: I saw you arrive on this island, it was me who guided you to the portal to reach me. Now go back through the portal to free me!", bye, false);
        DialogueOption what2 = new("What is this Tendril?",
            "The Tendril is some sort of root that wants to take over the islands of vill. It controls the things it clings to and ensnares them with its power.",
            false);
        // Three opening questions: two lead to what2, and the name question leads to munu2, which
        // carries bye.
        List<DialogueOption> options = new()
        {
            new("Who are you?", "I am Trokar, the Tendril denier, sworn to defy the dark roots that seek to ensnare the islands of Vill.", what2),
            new("Are you stuck?", "Ah... very observant of you. I was unable to escape the Tendrils grasp and it pinned me to this rock.", what2),
            new("Did you call me Munu?!", "Yes, that is your name, is it not?", munu2)
        };
        game.ShowDialogue("Munu! We finally meet!\nI was awaiting your arrival with great anticipation.");
        game.ShowDialogueOptions(options);
    }

    void GetGoingDialogue()
    {
        game.ShowDialogue("What are you still doing here? Get going!");
        game.ShowDialogueOptions(new() { bye });
    }
}
