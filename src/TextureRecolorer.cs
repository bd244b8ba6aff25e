/*
 * Repaints team uniform textures. Each source pixel is mapped by its dominant channel to one of
 * four team colors, brightened or darkened according to its original alpha, and written into a
 * target texture. TextureRecolorer holds the colors, optionally taken from a GameInfo, and runs
 * every RecoloringTextureData entry in turn.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class RecolorPair
{
    public Color source;
    public Color replacement;
}

[System.Serializable]
public class RecoloringTextureData
{
    public const int HALF_ALPHA = 127;

    public Texture2D sourceTexture;
    public Texture2D targetTexture;

    public void RecolorTexture(TextureRecolorer tr)
    {
        // GetPixels32 needs a readable source texture, and SetPixels32 later needs a target with
        // the same pixel count.
        var sourcePixels = sourceTexture.GetPixels32();
        for(int i = 0; i < sourcePixels.Length; i++)
        {
            // Alpha is read first because assigning a team color also replaces the pixel's alpha.
            float alpha = sourcePixels[i].a;
            // Pure black marks the jersey, blue-dominant pixels the accent, green-dominant the
            // stripe and red-dominant the pants. Pixels whose top channels tie, such as gray or
            // white, keep their own color.
            if (sourcePixels[i].r == 0 && sourcePixels[i].g == 0 && sourcePixels[i].b == 0)
            {
                sourcePixels[i] = tr._jerseyColor;
            }
            else if (sourcePixels[i].b > sourcePixels[i].r && sourcePixels[i].b > sourcePixels[i].g)
            {
                sourcePixels[i] = tr._accentColor;
            }
            else if (sourcePixels[i].g > sourcePixels[i].r && sourcePixels[i].g > sourcePixels[i].b)
            {
                sourcePixels[i] = tr._stripeColor;
            }else if(sourcePixels[i].r > sourcePixels[i].g && sourcePixels[i].r > sourcePixels[i].b)
            {
                sourcePixels[i] = tr._pantColor;
            }

            // An alpha of 127 or more brightens, from ×1 at 127 toward ×_highlightPct at 255.
            // Lower alpha darkens, from ×_shadowPct at 0 toward ×1 at 127. At alpha 255 with 1.75,
            // a channel of 100 becomes 175, and a channel of 200 clamps to 255.
            if(alpha >= HALF_ALPHA)
            {
                float pct = MathUtil.LerpBetween(1f, tr._highlightPct, HALF_ALPHA, 255f, alpha);
                sourcePixels[i].r = (byte)Mathf.Clamp(sourcePixels[i].r * pct, 0, 255);
                sourcePixels[i].g = (byte)Mathf.Clamp(sourcePixels[i].g * pct, 0, 255);
                sourcePixels[i].b = (byte)Mathf.Clamp(sourcePixels[i].b * pct, 0, 255);
            }
            else
            {
                float pct = MathUtil.LerpBetween(tr._shadowPct, 1f, 0f, HALF_ALPHA, alpha);
                sourcePixels[i].r = (byte)Mathf.Clamp(sourcePixels[i].r * pct, 0, 255);
                sourcePixels[i].g = (byte)Mathf.Clamp(sourcePixels[i].g * pct, 0, 255);
                sourcePixels[i].b = (byte)Mathf.Clamp(sourcePixels[i].b * pct, 0, 255);
            }                   
        }
        targetTexture.SetPixels32(sourcePixels);
        // Apply is needed after SetPixels32 so the modified pixels are uploaded to the GPU.
        targetTexture.Apply();
    }
}

public class TextureRecolorer : MonoBehaviour
{
    public Color32 _jerseyColor;
    public Color32 _pantColor;
    public Color32 _stripeColor;
    public Color32 _accentColor;

    public float _highlightPct = 1.75f;
    public float _shadowPct = 0.35f;

    public List<RecoloringTextureData> _data = new List<RecoloringTextureData>();

    public void DoRecoloring(GameInfo gameInfo)
    {
        // Without a GameInfo, the inspector colors are kept.
        if(gameInfo != null)
        {
            _jerseyColor = gameInfo._jerseryColor;
            _pantColor = gameInfo._pantColor;
            _stripeColor = gameInfo._stripeColor;
            _accentColor = gameInfo._accentColor;
        }
        foreach (var data in _data)
        {
            Debug.Log("Recoloring " + data.sourceTexture.name + " to " + data.targetTexture.name);
            data.RecolorTexture(this);
        }
    }
}
