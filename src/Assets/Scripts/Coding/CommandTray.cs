using UnityEngine;
using DG.Tweening;

//the tray of command blocks; a chain sound loops while a block is dragged
public class CommandTray : MonoBehaviour {
    const string chainSound = "block-code-chain-loop";
    static Tween chainTween;
    public tk2dUIItem scrollDownButton;

    void Start() {
        scrollDownButton.OnClick += ScrollDown;
    }

    //all the blocks fit the tray: the button only ends the tutorial that points at it
    void ScrollDown() {
        if (TutorialManager.instance.GetCurrentTutorial() == "tut-coding2nd-1") {
            TutorialManager.instance.HideTutorial();
        }
    }

    public static void StartChainAudio() {
        CuriousSound.instance.PlaySoundLooping(chainSound, CuriousSoundSFX.Coding, 0, 0f, 1f);
        // Killing a pending fade first keeps its OnComplete from stopping the loop that was just
        // restarted.
        chainTween.Kill();
        chainTween = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume(chainSound, CuriousSoundSFX.Coding), x => CuriousSound.instance.SetSoundLoopingVolume(chainSound, CuriousSoundSFX.Coding, x), 1.0f, 0.25f);
    }

    public static void FadeChainAudio() {
        chainTween.Kill();
        // Fades to 0 over 0.25 s before stopping; a StartChainAudio within that time kills this
        // tween, so the loop keeps playing.
        chainTween = DOTween.To(() => CuriousSound.instance.GetSoundLoopingVolume(chainSound, CuriousSoundSFX.Coding), x => CuriousSound.instance.SetSoundLoopingVolume(chainSound, CuriousSoundSFX.Coding, x), 0.0f, 0.25f).OnComplete(delegate { CuriousSound.instance.StopSoundLooping(chainSound, CuriousSoundSFX.Coding); });
    }
}
