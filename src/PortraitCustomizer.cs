/*
 * Edits the colors of the player shown by PortraitBuilder. SetFieldsWithCurrentPlayerData loads a
 * player and takes the head, hair and beard material instances of the player model. It then
 * assigns each Current property; each setter wraps the index, shows it in a text box and pushes
 * the color to a material. The preview buttons step the indices by one through those setters.
 * SaveChangesToDatabase writes the indices into a cloned PlayerDatabase, which
 * PortraitBuilder.playerDb returns from then on in place of the scene database.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Init fetches the PortraitBuilder from this same GameObject.
/// </summary>
[RequireComponent(typeof(PortraitBuilder))]
public class PortraitCustomizer : MonoBehaviour {

    [SerializeField]
    private GameObject customizePanel;
    [SerializeField]
    private GameObject beardPanel;
    [SerializeField]
    private GameObject hairPanel;
    [SerializeField]
    private Text skinToneTextBox;
    [SerializeField]
    private Text eyeColorTextBox;
    [SerializeField]
    private Text eyebrowColorTextBox;
    [SerializeField]
    private Text hairColorTextBox;
    [SerializeField]
    private Text beardColorTextBox;

    /// <summary>
    /// Each index stays -1 until SetFieldsWithCurrentPlayerData assigns the player's values.
    /// </summary>
    private int currentSkinToneIdx = -1;
    private int currentEyeColorIdx = -1;
    private int currentEyebrowColorIdx = -1;
    private int currentHairColorIdx = -1;
    private int currentBeardColorIdx = -1;

    /// <summary>
    /// These hold the material instances of the shown head, beard and hair. The setters write to
    /// them, so changes show on the model at once.
    /// </summary>
    private Material currentHeadMaterial;
    private Material currentBeardMaterial;
    private Material currentHairMaterial;

    private PlayerInfo currentPlayer;
    private PortraitBuilder portraitBuilder;

    private PlayerModelColorSettings colorSettings;

    /// <summary>
    /// Holds the clone made by SwitchPanelOnOff or SaveChangesToDatabase; once it is set,
    /// PortraitBuilder.playerDb returns it.
    /// </summary>
    [HideInInspector]
    public PlayerDatabase modifiedDatabase;

    public int CurrentSkinToneIdx 
    {
        get 
        { 
            return currentSkinToneIdx; 
        }
        set 
        {
            // Skin tones are 1-based and wrap: with 6 tones, 7 becomes 1 and 0 becomes 6.
            if (value > portraitBuilder._playerModelCustomizer.colorSettings._skinTones.Count)
            {
                currentSkinToneIdx = 1;
            }
            else if (value < 1)
            {
                currentSkinToneIdx = portraitBuilder._playerModelCustomizer.colorSettings._skinTones.Count;
            }
            else
            {
                currentSkinToneIdx = value;
            }

            skinToneTextBox.text = currentSkinToneIdx.ToString();
            // The head's beard channel depends on skin tone, so it is recomputed with the same
            // stubble blend as SetupPlayerModel. The blend uses the player's stored facial hair
            // color.
            if (currentPlayer._facialHairModel == 0) 
            {
                Color beardColor = colorSettings.GetHairColor (currentPlayer._facialHairColor) * colorSettings._stubbleColorWeight + colorSettings.GetSkinTone(currentSkinToneIdx) * (1f - colorSettings._stubbleColorWeight);
                beardColor.a = 1f;
                currentHeadMaterial.SetColor (PlayerModelCustomizer.BEARD_COLOR, beardColor);
            } else {
                currentHeadMaterial.SetColor (PlayerModelCustomizer.BEARD_COLOR, colorSettings.GetSkinTone(currentSkinToneIdx));
            }

            currentHeadMaterial.SetColor(PlayerModelCustomizer.SKIN_COLOR, portraitBuilder._playerModelCustomizer.colorSettings.GetSkinTone(currentSkinToneIdx));
        }
    }

    public int CurrentEyeColorIdx
    {
        get
        {
            return currentEyeColorIdx;
        }
        set
        {
            // These indices are 0-based and wrap: with 4 eye colors, 4 becomes 0 and -1 becomes 3.
            if (value >= portraitBuilder._playerModelCustomizer.colorSettings._eyeColors.Count)
            {
                currentEyeColorIdx = 0;
            }
            else if (value < 0)
            {
                currentEyeColorIdx = portraitBuilder._playerModelCustomizer.colorSettings._eyeColors.Count - 1;
            }
            else
            {
                currentEyeColorIdx = value;
            }

            eyeColorTextBox.text = currentEyeColorIdx.ToString();
            currentHeadMaterial.SetColor(PlayerModelCustomizer.EYE_COLOR, portraitBuilder._playerModelCustomizer.colorSettings.GetEyeColor(currentEyeColorIdx));
        }
    }

    public int CurrentEyebrowColorIdx
    {
        get
        {
            return currentEyebrowColorIdx;
        }
        set
        {
            // Eyebrows draw from the hair color list.
            if (value >= portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count)
            {
                currentEyebrowColorIdx = 0;
            }
            else if (value < 0)
            {
                currentEyebrowColorIdx = portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count - 1;
            }
            else
            {
                currentEyebrowColorIdx = value;
            }

            eyebrowColorTextBox.text = currentEyebrowColorIdx.ToString();
            currentHeadMaterial.SetColor(PlayerModelCustomizer.EYEBROW_COLOR, portraitBuilder._playerModelCustomizer.colorSettings.GetHairColor(currentEyebrowColorIdx));
        }
    }

    public int CurrentHairColorIdx
    {
        get
        {
            return currentHairColorIdx;
        }
        set
        {
            if (value >= portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count)
            {
                currentHairColorIdx = 0;
            }
            else if (value < 0)
            {
                currentHairColorIdx = portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count - 1;
            }
            else
            {
                currentHairColorIdx = value;
            }

            hairColorTextBox.text = currentHairColorIdx.ToString();

            // This material stays null until a player with a hair style has been shown.
            if (currentHairMaterial != null)
            {
                currentHairMaterial.SetColor(PlayerModelCustomizer.SKIN_COLOR, portraitBuilder._playerModelCustomizer.colorSettings.GetHairColor(currentHairColorIdx));
            }
        }
    }

    public int CurrentBeardColorIdx
    {
        get
        {
            return currentBeardColorIdx;
        }
        set
        {
            if (value >= portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count)
            {
                currentBeardColorIdx = 0;
            }
            else if (value < 0)
            {
                currentBeardColorIdx = portraitBuilder._playerModelCustomizer.colorSettings._hairColors.Count - 1;
            }
            else
            {
                currentBeardColorIdx = value;
            }

            beardColorTextBox.text = currentBeardColorIdx.ToString();

            // This material stays null until a player with a beard model has been shown.
            if (currentBeardMaterial != null)
            {
                currentBeardMaterial.SetColor(PlayerModelCustomizer.SKIN_COLOR, portraitBuilder._playerModelCustomizer.colorSettings.GetHairColor(currentBeardColorIdx));
            }
        }
    }

    /// <summary>
    /// Must run before SetFieldsWithCurrentPlayerData or any setter, since they read
    /// portraitBuilder and colorSettings.
    /// </summary>
    public void Init()
    {
        portraitBuilder = GetComponent<PortraitBuilder>();
        // Caches Game.colorSettings as it is at this moment.
        colorSettings = portraitBuilder._playerModelCustomizer.colorSettings;
    }

    public void SwitchPanelOnOff()
    {
        customizePanel.SetActive(!customizePanel.activeSelf);

        // The first opening clones the database through playerDb, which still returns the scene
        // database at that point because modifiedDatabase is null.
        if (modifiedDatabase == null)
        {
            modifiedDatabase = Instantiate<PlayerDatabase>(portraitBuilder.playerDb);
        }
    }

    public void SetFieldsWithCurrentPlayerData(int playerIdx)
    {
        // currentPlayer must be set before the setters run, because the skin setter reads its
        // facial hair data.
        currentPlayer                       = portraitBuilder.playerDb.GetPlayerByIdx(playerIdx);
        
        if (currentPlayer._facialHairModel <= 0)
        {
            beardPanel.SetActive(false);
        }
        else
        {
            beardPanel.SetActive(true);
            // Beard and hair numbers are 1-based, as in PlayerModelCustomizer. When there is none,
            // the panel is hidden.
            currentBeardMaterial = portraitBuilder._playerModelCustomizer._beards[currentPlayer._facialHairModel - 1].GetComponent<SkinnedMeshRenderer>().material;
        }

        if (currentPlayer._hairStyle == 0)
        {
            hairPanel.SetActive(false);
        }
        else
        {
            hairPanel.SetActive(true);
            currentHairMaterial = portraitBuilder._playerModelCustomizer._hairs[currentPlayer._hairStyle - 1].GetComponent<SkinnedMeshRenderer>().material;
        }

        // The materials are fetched before the setters below, which write into them.
        currentHeadMaterial = portraitBuilder._playerModelCustomizer._heads[currentPlayer._headModel - 1].GetComponent<SkinnedMeshRenderer>().material;
        

        // Each assignment goes through the wrapping setter, so a stored value out of range is
        // shown wrapped.
        CurrentSkinToneIdx                  = currentPlayer._skinTone;
        CurrentEyeColorIdx                  = currentPlayer._eyeColor;

        CurrentEyebrowColorIdx              = currentPlayer._eyebrowColor;
        
        CurrentHairColorIdx                 = currentPlayer._hairColor;
        CurrentBeardColorIdx                = currentPlayer._facialHairColor;
    }

    public void OnPreviewNextButtonPressed(int typeIdx)
    {
        // typeIdx is cast to CustomizerType, and values with no case are only logged. Each ++
        // reads the property and writes it back through the wrapping setter.
        switch ((CustomizerType)typeIdx)
        {
            case CustomizerType.Skin:
                CurrentSkinToneIdx++;
                break;
            case CustomizerType.Eye:
                CurrentEyeColorIdx++;
                break;
            case CustomizerType.Eyebrow:
                CurrentEyebrowColorIdx++;
                break;
            case CustomizerType.Hair:
                CurrentHairColorIdx++;
                break;
            case CustomizerType.Beard:
                CurrentBeardColorIdx++;
                break;
            default:
                Debug.Log("This setting " + typeIdx + " is not supported.");
                break;
        }
    }

    public void OnPreviewPreviousButtonPressed(int typeIdx)
    {
        // Steps back by one in the same way, wrapping at the low end.
        switch ((CustomizerType)typeIdx)
        {
            case CustomizerType.Skin:
                CurrentSkinToneIdx--;
                break;
            case CustomizerType.Eye:
                CurrentEyeColorIdx--;
                break;
            case CustomizerType.Eyebrow:
                CurrentEyebrowColorIdx--;
                break;
            case CustomizerType.Hair:
                CurrentHairColorIdx--;
                break;
            case CustomizerType.Beard:
                CurrentBeardColorIdx--;
                break;
            default:
                Debug.Log("This setting " + typeIdx + " is not supported.");
                break;
        }
    }

    public void SaveChangesToDatabase()
    {
        // Cloning here as well lets a save work even if the panel was never opened.
        if (modifiedDatabase == null)
        {
            modifiedDatabase = Instantiate<PlayerDatabase>(portraitBuilder.playerDb);
        }

        // These writes go to the shown player in the copy that browsing reads. A copy made by this
        // call loads its players a frame later, so they then go to the player as selected.
        currentPlayer = modifiedDatabase.GetPlayerByIdx(currentPlayer._idx) ?? currentPlayer;
        currentPlayer._skinTone                   = currentSkinToneIdx;
        currentPlayer._eyeColor                   = currentEyeColorIdx;
        currentPlayer._eyebrowColor               = currentEyebrowColorIdx;
        currentPlayer._facialHairColor            = currentBeardColorIdx;
        currentPlayer._hairColor                  = currentHairColorIdx;
    }
}
