/*
 * Plain data holder for a state number with speed and time values.
 */
using UnityEngine;

public class AnimSequence
{
	public int state = 0;
    public float speed = 1.0f;
    public float time = 1.0f;
}
