/*
 * The play button of the coding scene. A click turns the open book's blocks into one wheel-step
 * list per block and gives them, with the selected song, to PlayDrawnLine. PlayDrawnLine's OnStop
 * puts the button back to its play look. Both handlers are attached in OnEnable and removed in
 * OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

//the coding book's play button: the doll dances the book's blocks to the selected song
public class PlaySequence : MonoBehaviour {
    [HideInInspector]
    public BLEToyAudioPhraseSong selectedSong;

    /// <summary>
    /// Each forward or backward block repeats its step this many times.
    /// </summary>
    const int straightSteps = 4;

    tk2dUIItem item;
    PlayDrawnLine playDrawnLine;
    BasePlayButton playButton;

    void Awake() {
        item = GetComponent<tk2dUIItem>();
        playDrawnLine = GetComponent<PlayDrawnLine>();
        playButton = GetComponent<BasePlayButton>();
    }

    void OnEnable() {
        item.OnClick += play;
        playDrawnLine.OnStop += playButton.OnStopPlaying;
    }

    void OnDisable() {
        item.OnClick -= play;
        playDrawnLine.OnStop -= playButton.OnStopPlaying;
    }

    void play() {
        // While the doll is already travelling, the activity, song and steps are left as they are.
        if (!playDrawnLine.travelingDrawing) {
            playDrawnLine.currentActivity = Activity.BlockCoding;
            playDrawnLine.song = selectedSong;
            playDrawnLine.stepList = BookToSteps(BlockCodingSequenceLoader.ReadContainers(CodingBook.instance));
        }
        playDrawnLine.Play();//stops when already playing
    }

    //one step list per block; a combined block's arm move comes first (its type), then its wheel move
    public static List<List<wheelSteps>> BookToSteps(List<List<int>> data) {
        List<List<wheelSteps>> stepList = new List<List<wheelSteps>>();
        foreach (List<int> types in data) {
            List<wheelSteps> steps = new List<wheelSteps>();
            foreach (int type in types) {
                // A combined block adds both lists in stored order. For example, [ArmsUp, Forward]
                // gives one arm entry, then 4 forward entries.
                steps.AddRange(typeToSteps((CommandType)type));
            }
            stepList.Add(steps);
        }
        return stepList;
    }

    static List<wheelSteps> typeToSteps(CommandType type) {
        switch (type) {
        case CommandType.Forward:
            return Enumerable.Repeat(new wheelSteps(1, 1, 0), straightSteps).ToList();
        case CommandType.Backward:
            return Enumerable.Repeat(new wheelSteps(-1, -1, 0), straightSteps).ToList();
        case CommandType.CounterFull:
            // A full turn is 11 entries and a half turn is 6; each direction uses the opposite
            // signs.
            return Enumerable.Repeat(new wheelSteps(1, -1, 0), 11).ToList();
        case CommandType.ClockwiseFull:
            return Enumerable.Repeat(new wheelSteps(-1, 1, 0), 11).ToList();
        case CommandType.CounterHalf:
            return Enumerable.Repeat(new wheelSteps(1, -1, 0), 6).ToList();
        case CommandType.ClockwiseHalf:
            return Enumerable.Repeat(new wheelSteps(-1, 1, 0), 6).ToList();
        default://arm moves: ArmsDown (1) to LeftArmDown (7), as PlayDrawnLine numbers them
            // The arm number counts from ArmsDown, so ArmsDown gives 1 and each later arm type
            // gives one more.
            return new List<wheelSteps>{new wheelSteps(0, 0, type - CommandType.ArmsDown + 1)};
        }
    }
}
