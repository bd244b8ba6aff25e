/*
 * Reads its Button's normal color at Start; GiveColor then writes it into the scene's
 * EffectPreviewHelper as currentColor, which the next Space or click applies.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewColorSetter : MonoBehaviour
{
    private Color colorToGive;
    private EffectPreviewHelper helper;
    
    private void Start()
    {
        colorToGive = GetComponent<Button>().colors.normalColor;
        
        helper = FindObjectOfType<EffectPreviewHelper>();
    }

    public void GiveColor()
    {
        helper.currentColor =colorToGive;
        
    }
}
