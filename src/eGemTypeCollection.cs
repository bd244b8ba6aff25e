/*
 * Serializable class holding a list of gem types.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class eGemTypeCollection{
    public List<eGemType> EGemTypes;
}
