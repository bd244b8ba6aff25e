/*
 * Serializable data holders: ApiRoot wraps an array of Refs, and each Refs carries an id, a value,
 * a label and a master flag.
 */
using System;
using UnityEngine;

[Serializable]
public class ApiRoot
{
    public ApiRoot() {
        
    }
    // Members
    public Refs[] refs;
}

[Serializable]
public class Refs
{
    public Refs() {}
    // Members
    public string id;
    public string refValue;
    public string label;
    public bool isMasterRef;
}
