/*
 * Coroutine yield that waits until the given CuriousSound raises OnVOChainComplete once, whatever
 * the ID; the handler then unsubscribes itself, so keepWaiting stays false afterwards.
 */
using UnityEngine;

public class WaitForCuriousSoundVOChainComplete : CustomYieldInstruction
{
    private CuriousSound sound;
    private bool isComplete;

    public WaitForCuriousSoundVOChainComplete(CuriousSound curiousSound)
    {
        sound = curiousSound;
        sound.OnVOChainComplete += HandleComplete;

        isComplete = false;
    }

    private void HandleComplete(string id)
    {
        sound.OnVOChainComplete -= HandleComplete;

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
