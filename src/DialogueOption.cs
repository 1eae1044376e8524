/*
 * Holds one dialogue choice, its reply, and optionally another option that choosing it unlocks.
 * Every constructor overload chains to the five-argument one. When arguments are left out, unlocks
 * defaults to null, unlocked to true and closesDialogue to false.
 */
using UnityEngine;

public class DialogueOption {

    public string text;
    public string answer;
    public DialogueOption unlocks;
    public bool unlocked;
    public bool closesDialogue;

    public DialogueOption(string text, string answer) : this(text ,answer, null, true) {

    }
    public DialogueOption(string text, string answer, DialogueOption unlocks) : this(text, answer, unlocks, true) {

    }
    public DialogueOption(string text, string answer, bool unlocked) : this(text, answer, null, unlocked) {

    }
    public DialogueOption(string text, string answer, DialogueOption unlocks, bool unlocked) : this(text,answer,unlocks, unlocked, false) {

    }
    public DialogueOption(string text, string answer, bool unlocked, bool closesDialogue) : this(text, answer, null, unlocked, closesDialogue) {

    }
    public DialogueOption(string text, string answer, DialogueOption unlocks, bool unlocked, bool closesDialogue) {
        this.text = text;
        this.answer = answer;
        this.unlocks = unlocks;
        this.unlocked = unlocked;
        this.closesDialogue = closesDialogue;
    }

    /// <summary>
    /// Only sets the linked option's unlocked flag; this option itself is left unchanged.
    /// </summary>
    public void Choose() {
        if(unlocks != null) {
            unlocks.unlocked = true;
        }
    }

}
