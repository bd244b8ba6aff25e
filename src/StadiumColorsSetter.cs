/*
 * Paints the arena's shared materials for the rink boards, animated screen, crowd and stanchions,
 * either from inspector colors or from the CPU team's jersey colors, which are looked up after
 * each scene load. The non-custom path does not touch the stanchions. They receive team colors
 * only through the separate user and CPU methods, which need OnLevelWasLoaded to have filled in
 * the color info first.
 */
using UnityEngine;

public class StadiumColorsSetter : MonoBehaviour
{
    [SerializeField]
    MeshRenderer rinkBoradsRenderer;
    [SerializeField]
    MeshRenderer animatedScreenRenderer;
    [SerializeField]
    MeshRenderer stanchionsRenderer;
    [SerializeField]
    MeshRenderer crowdRenderer;

    [Tooltip("If this is checked, the stadium will alwyas load with bottom stripe of the color defined below, other colors will be set to CPU team colors.")]
    [SerializeField]
    bool useCustomBottomDasherColor;
    [Tooltip("If this is checked, the stadium will alwyas load with colors that are defined below. If this isn't checked - stadium will use home (CPU) team colors")]
    [SerializeField]
    bool useCustomColors;

    TeamColorInfo userTeamColorInfo;
    TeamColorInfo cpuTeamColorInfo;

    [Tooltip("This value is used to tone crowd color when used with team colors. I.e. value of 0.4 will make crowd much darker than teams jersey color.")]
    [SerializeField]
    float crowdMainColorPower = 0.4f;
    [Tooltip("This value is used to tone crowd color when used with team colors. I.e. value of 0.4 will make crowd much darker than teams jersey color.")]
    [SerializeField]
    float crowdSecondaryColorPower = 0.3f;

    [Tooltip("Color for top paint of rink boards and top part of stanchions")]
    [SerializeField]
    Color topCustomColor = Color.blue;
    [Tooltip("Color for middle part of stanchions")]
    [SerializeField]
    Color middleCustomColor = Color.white;
    [Tooltip("Color for bottom part of stanchions and animated screen background")]
    [SerializeField]
    Color bottomCustomColor= Color.yellow;

    [Tooltip("Color for dominant shirts color of crowd")]
    [SerializeField]
    Color crowdCustomMainColor= Color.black;
    [SerializeField]
    Color crowdCustomSecondaryColor = Color.black;

    void OnLevelWasLoaded(int level)
    {
        // Team colors are fetched on every scene load and applied at once.
        cpuTeamColorInfo = Game.colorSettings.GetColorsFromTeamIdx(Game.currentGameInfo._teamJerseyIdx);
        userTeamColorInfo = Game.colorSettings.GetColorsForUserTeam(Game.userInfo.userColorName);
        SetStadiumColors();
    }

    public void SetStadiumColors()
    {
        // Custom colors override everything, including the stanchions and the custom bottom-stripe
        // option.
        if (useCustomColors)
        {
            SetCustomColors();
        }
        else
        {
            if (useCustomBottomDasherColor)
            {
                // Setting a color on sharedMaterial changes the material itself, so every renderer
                // that uses it changes too. In the editor, the asset keeps the new color.
                rinkBoradsRenderer.sharedMaterial.SetColor("_ColorG", bottomCustomColor);
            }
            else
            {
                rinkBoradsRenderer.sharedMaterial.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyTorso1));
            }
            // The crowd gets toned team colors: Scale receives the power setting for its first
            // three arguments and 1.0 for the fourth.
            crowdRenderer.sharedMaterial.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyPrimary).Scale(crowdMainColorPower, crowdMainColorPower, crowdMainColorPower, 1.0f));
            crowdRenderer.sharedMaterial.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyTorso1).Scale(crowdSecondaryColorPower, crowdSecondaryColorPower, crowdSecondaryColorPower, 1.0f));

            rinkBoradsRenderer.sharedMaterial.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyPrimary));

            animatedScreenRenderer.sharedMaterial.SetColor("_ColorBG", Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyTorso1));
        }
    }

    void SetCustomColors()
    {
        rinkBoradsRenderer.sharedMaterial.SetColor("_ColorR", topCustomColor);
        rinkBoradsRenderer.sharedMaterial.SetColor("_ColorG", bottomCustomColor);
        animatedScreenRenderer.sharedMaterial.SetColor("_ColorBG", bottomCustomColor);
        crowdRenderer.sharedMaterial.SetColor("_ColorG", crowdCustomMainColor);
        crowdRenderer.sharedMaterial.SetColor("_ColorB", crowdCustomSecondaryColor);
        SetStanchionsColors(topCustomColor, middleCustomColor, bottomCustomColor);
    }

    public void SetUserTeamStanchionColors()
    {
        // Top, middle and bottom take the user team's primary, second torso and first torso
        // colors.
        SetStanchionsColors(Game.colorSettings.GetJerseyColor(userTeamColorInfo._jerseyPrimary), Game.colorSettings.GetJerseyColor(userTeamColorInfo._jerseyTorso2), Game.colorSettings.GetJerseyColor(userTeamColorInfo._jerseyTorso1));
    }

    public void SetCPUTeamStanchionColors()
    {
        // Uses the same color order as the user version, but with the CPU team's colors.
        SetStanchionsColors(Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyPrimary), Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyTorso2), Game.colorSettings.GetJerseyColor(cpuTeamColorInfo._jerseyTorso1));
    }

    public void SetStanchionsColors(Color top, Color mid, Color bot)
    {
        stanchionsRenderer.sharedMaterial.SetColor("_ColorTop", top);
        stanchionsRenderer.sharedMaterial.SetColor("_ColorMiddle", mid);
        stanchionsRenderer.sharedMaterial.SetColor("_ColorBottom", bot);
    }
}
