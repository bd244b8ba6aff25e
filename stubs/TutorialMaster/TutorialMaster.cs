// Stand-in for the Tutorial Master asset's static calls: which tutorial of the scene's
// TutorialMasterScript plays and which of its frames is current. Nothing is drawn: the scripts
// show each frame themselves.
using System.Collections.Generic;
using UnityEngine;

// The asset's static classes have lower-case names, as the scripts call them.
#pragma warning disable CS8981

namespace HardCodeLab.TutorialMaster
{
    static class State
    {
        internal static TutorialMasterScript script;
        internal static int tutorialId = -1;
        internal static int frameId;
        internal static bool playing;
        internal static readonly Dictionary<int, int> savedFrames = new Dictionary<int, int>();

        internal static int FrameCount
        {
            get
            {
                if (script == null || tutorialId < 0 || tutorialId >= script.myTutorials.Count) return 0;
                return script.myTutorials[tutorialId].myFrames.Count;
            }
        }

        internal static void LogFrame(string what)
        {
            string name = frameId < FrameCount ? script.myTutorials[tutorialId].myFrames[frameId].frameName : "";
            Debug.Log("[Tutorial] " + what + ": tutorial " + tutorialId + ", frame " + frameId + " \"" + name + "\"");
        }
    }

    // Where each tutorial was left.
    public static class data
    {
        public static void Reset()
        {
            State.savedFrames.Clear();
        }
    }

    public static class tutorial
    {
        public static bool isPlaying { get { return State.playing; } }

        public static void Init()
        {
            State.script = TutorialMasterScript.Active;
        }

        // Plays a tutorial from its first frame, or with resume from the frame where it was left.
        public static void Start(int tutorialId, bool resume)
        {
            if (State.script == null) State.script = TutorialMasterScript.Active;
            if (State.script == null || tutorialId < 0 || tutorialId >= State.script.myTutorials.Count)
            {
                Debug.LogError("[Tutorial] no tutorial " + tutorialId);
                return;
            }
            if (State.playing) Stop();
            State.tutorialId = tutorialId;
            int saved;
            State.frameId = resume && State.savedFrames.TryGetValue(tutorialId, out saved) ? saved : 0;
            State.playing = State.FrameCount > 0;
            State.LogFrame("start");
        }

        public static void Stop()
        {
            if (!State.playing) return;
            State.savedFrames[State.tutorialId] = State.frameId;
            State.playing = false;
            State.LogFrame("stop");
        }
    }

    public static class frame
    {
        public static int id { get { return State.frameId; } }

        public static void Init()
        {
            if (!State.playing) State.frameId = 0;
        }

        // The next frame; after the last one the tutorial is over and the last frame stays current.
        public static void Next()
        {
            if (!State.playing) return;
            if (State.frameId + 1 < State.FrameCount)
            {
                State.frameId++;
                State.LogFrame("next");
            }
            else
            {
                State.playing = false;
                State.savedFrames.Remove(State.tutorialId);
                State.LogFrame("finished");
            }
        }

        public static void Goto(int frameId)
        {
            if (!State.playing || frameId < 0 || frameId >= State.FrameCount) return;
            State.frameId = frameId;
            State.LogFrame("go to");
        }
    }
}
