/*
 * Plain holder pairing a text string with a position vector.
 */
using UnityEngine;

public class ResultPos {
    public string text;
    public Vector3 pos;
}
