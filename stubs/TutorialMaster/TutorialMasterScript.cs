// Stand-in for the Tutorial Master asset's scene component: it only holds the tutorials and their
// frames, which the scene fills; the HardCodeLab.TutorialMaster calls step through them.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialMasterScript : MonoBehaviour
{
    [Serializable]
    public class frameClass
    {
        public string frameName = "";
        public string descriptionText = "";
        public bool isMackenzie;
    }

    [Serializable]
    public class tutorialClass
    {
        public List<frameClass> myFrames = new List<frameClass>();
    }

    public List<tutorialClass> myTutorials = new List<tutorialClass>();

    static TutorialMasterScript _active;

    // The scene's tutorial holder: the one awake most lately, else any in the scene.
    internal static TutorialMasterScript Active
    {
        get
        {
            if (_active == null) _active = FindObjectOfType<TutorialMasterScript>();
            return _active;
        }
    }

    void Awake()
    {
        _active = this;
    }
}
