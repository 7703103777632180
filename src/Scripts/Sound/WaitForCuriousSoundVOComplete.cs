/*
 * Coroutine yield keyed to OnVOComplete: the sound's first completion event after construction
 * ends the wait and removes the handler.
 */
using UnityEngine;

public class WaitForCuriousSoundVOComplete : CustomYieldInstruction
{
    private CuriousSound sound;
    private bool isComplete;

    public WaitForCuriousSoundVOComplete(CuriousSound curiousSound)
    {
        sound = curiousSound;
        sound.OnVOComplete += HandleComplete;

        isComplete = false;
    }

    private void HandleComplete(string id)
    {
        sound.OnVOComplete -= HandleComplete;

        isComplete = true;
    }

    public override bool keepWaiting
    {
        get
        {
            return !isComplete;
        }
    }

}
