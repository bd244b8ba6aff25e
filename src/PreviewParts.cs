/*
 * Serializable settings for one EffectPreviewHelper preview case: tint, gem icons to hide, slash
 * and shatter prefabs, slash spawn point, duration and scatter flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct PreviewParts
{
    public Color previewColor;
    public List<Image> gemIcons;
    public GameObject slashEffectPrefab;
    public GameObject shatterEffectPrefab;
    public RectTransform spawnPosition;
    /// <summary>
    /// Seconds before the icons reappear and the case can replay.
    /// </summary>
    public float previewDuration;
    public bool randomPositionSpawn;
}
