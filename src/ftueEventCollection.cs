/*
 * Serializable class holding a list of FtueEventDescriptor entries.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using static FTUE;

[System.Serializable]
public class ftueEventCollection
{
    public List<FtueEventDescriptor> FtueEvents;
}
