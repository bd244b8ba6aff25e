using System;

/// <summary>
/// This holds the LocalizationItem array where we will store our data
/// Created to match the structure of the JSON file
/// </summary>
[Serializable]
public class LocalizationData
{
    /// <summary>
    /// JsonUtility matches by field name, so this must stay "items", as in
    /// {"items":[{"key":"k","value":"v"}]}.
    /// </summary>
    public LocalizationItem[] items;
}
