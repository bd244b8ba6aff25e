using System;

/// <summary>
/// Enum added to allow switching of language
/// (!!) Caution, this is a list of available Languages, if the language is missing you need to add it here first
/// </summary> 
public enum Lang
{
    /// <summary>
    /// Saved PlayerPrefs values hold these names. Renaming one makes a saved choice fall back to
    /// EN. Every entry also needs a file in the LocalizationUtil map.
    /// </summary>
    EN,
    FR
}

/// <summary>
/// Object used to hold each localization
/// Needs to match the 'en.json' format
/// </summary>
[System.Serializable]
public class LocalizationItem
{
    /// <summary>
    /// These field names must match the keys in the JSON file. Each key must be unique within a
    /// file, because loading fails on a duplicate.
    /// </summary>
    public string key;
    public string value;
}
