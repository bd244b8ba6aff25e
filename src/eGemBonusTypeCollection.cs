/*
 * Serializable class holding a list of gem bonus types.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class eGemBonusTypeCollection
{
    public List<eGemBonusType> EGemBonusTypes;
}
