/*
 * Serializable data pairing a reward type with its target, tail and color.
 */
using UnityEngine;

[System.Serializable]
public class RewardUIElement
{
    public GameObject target;
    public GameObject tail;
    public Color32 color;

    public RewardType rewardType;
}
