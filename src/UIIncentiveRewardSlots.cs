/*
 * Collects reward objects through AddToSlots and then, in Attach, moves them all under one of
 * three layout containers chosen by their count. SetParent is called with worldPositionStays
 * false, so each object takes its place in the container's layout instead of keeping its old
 * screen position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIIncentiveRewardSlots: MonoBehaviour
{
    [SerializeField]
    private RectTransform parentTransform;

    [SerializeField]
    private RectTransform oneSlot;
    [SerializeField]
    private RectTransform twoSlots;
    [SerializeField]
    private RectTransform fourSlots;

    private const int SLOTS_PER_SLOT_OBJECT = 4;

    private List<RectTransform> ownedTransforms = new List<RectTransform>();

    public static int SlotsPerSlotObject
    {
        get
        {
            return SLOTS_PER_SLOT_OBJECT;
        }
    }

    public RectTransform OneSlot
    {
        get
        {
            return oneSlot;
        }
    }

    public RectTransform TwoSlots
    {
        get
        {
            return twoSlots;
        }
    }

    public RectTransform FourSlots
    {
        get
        {
            return fourSlots;
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            return parentTransform;
        }
    }
 
    public void AddToSlots(Transform rect)
    {
        ownedTransforms.Add(rect as RectTransform);
    }

    //Attach the UIIncentiveRewardObject to the slot-gameobject to reflect the size
    public void Attach()
    {
        RectTransform transform;
        // One object goes to oneSlot and two go to twoSlots; any other count, including zero,
        // three or more than four, goes to fourSlots.
        switch(ownedTransforms.Count)
        {
            case 1:
                transform = oneSlot;
                break;
            case 2:
                transform = twoSlots;
                break;
            default:
                transform = fourSlots;
                break;
        }
        
        foreach(RectTransform rectTransform in ownedTransforms)
        {
            rectTransform.SetParent(transform, false);
        }
    }
}
