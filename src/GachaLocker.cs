/*
 * Drives the visuals of a gacha reveal that shows either a locker or a bag. SetUpLockerMaterial
 * must run first: it clones the chest or bag material from Game.chestManager and assigns it to the
 * images, and every later step writes shader parameters to that clone. SetVisualsByID then maps a
 * numeric ID to a GachaTier and applies that tier's sprites, colours, hue and particle settings.
 * Each frame, Update pushes the animated chain and fisheye fields into the material when they
 * change, and OnLockerOpenedEvent passes the opening on to whoever set OnGachaOpened.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaLocker : MonoBehaviour
{
    [Header("Lockers")]
    [SerializeField] private AudioSource lockerAudioSource = null;
    [SerializeField] private GameObject lockerContainer = null;
    /// <summary>
    /// Sized 3 by default; SetLockerValuesByTier reads stageSprites[i] for each entry, so every
    /// tier's stageSprites needs at least this many sprites.
    /// </summary>
    [SerializeField] private Image[] lockerStageImages = new Image[3];
    [SerializeField] private Image lockerDoorImage;
    [SerializeField] private UIParticleSystem lockLowerPS = null;
    [SerializeField] private UIParticleSystem lockUpperPS = null;
    /// <summary>
    /// Indexed by the integer value of GachaTier, so entry order must follow that enum's numeric
    /// values.
    /// </summary>
    [SerializeField] private List<LockerTierValues> lockerValues = null;
    [SerializeField] private List<ParticleSystem> lockerParticlesWithDynamicColor = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> lockerParticlesWithDynamicBursts = new List<ParticleSystem>();
    /// <summary>
    /// Update copies this into ChainsColorIntensity whenever they differ, so setting it (for
    /// example from an animation) reaches the shader on the next Update.
    /// </summary>
    [Range(0.0f, 1.0f)] public float chainsColorIntensityAnimated;
    private float chainsColorIntensity;
    public float ChainsColorIntensity
    {
        get { return chainsColorIntensity; }
        set {
            chainsColorIntensity = value;
            gachaMaterial.SetFloat("_ChainsColorAmount", chainsColorIntensity);
        }
    }

    [Header("Challenge bag")]
    [SerializeField] private GameObject bagContainer = null;
    [SerializeField] private Image bagImage;
    [SerializeField] private List<BagTierValues> bagValues = null;
    [SerializeField] private List<ParticleSystem> bagParticlesWithDynamicColor = new List<ParticleSystem>();
    [SerializeField] private List<ParticleSystem> bagParticlesWithDynamicBursts = new List<ParticleSystem>();
    

    [Header("Shared")]
    [SerializeField] private Animator animator = null;

    private Material gachaMaterial;
    private float reconstructUVSize;
    [Range(0.0f, 0.12f)] public float fishEyeIntensityAnimated;
    private float fishEyeIntensity;

    public GameObject LockerContainer
    {
        get { return lockerContainer; }
    }
    public GameObject BagContainer
    {
        get { return bagContainer; }
    }
    public AudioSource AudioSource
    {
        get
        {
            if (lockerAudioSource == null)
            {
                // Falls back to an AudioSource on this GameObject when the serialized one is
                // unassigned, and caches it.
                lockerAudioSource = GetComponent<AudioSource>();
            }
            return lockerAudioSource;
        }
    }
    public float IdleAnimationLength
    {
        // Reports the length of whatever state layer 0 is in when called, not of a fixed idle
        // clip.
        get { return animator.GetCurrentAnimatorStateInfo(0).length; }
    }
    public Animator Animator
    {
        get { return animator; }
    }
    public float FishEyeIntensity
    {
        get
        {
            return fishEyeIntensity;
        }
        set
        {
            fishEyeIntensity = value;
            gachaMaterial.SetFloat("_FisheyeIntensity", fishEyeIntensity);


            // True only in bag mode, where the material is a clone of the bag material; the sprite
            // rect is then re-sent so the shader works within the sprite's own UV range.
            if(gachaMaterial.shader == Game.chestManager._bagMaterial.shader)
            {
                // Pixel rect divided by texture size: a 512-pixel-wide sprite starting at x 256 in
                // a 1024-wide texture gives spriteSize 0.5 and spriteMinX 0.25.
                reconstructUVSize = (bagImage.sprite.rect.xMax - bagImage.sprite.rect.xMin) / bagImage.sprite.texture.width;
                gachaMaterial.SetFloat("spriteSize", reconstructUVSize);
                gachaMaterial.SetFloat("spriteMinX", bagImage.sprite.rect.xMin / bagImage.sprite.texture.width);
                gachaMaterial.SetFloat("spriteMinY", bagImage.sprite.rect.yMin / bagImage.sprite.texture.height);
            }
        }
    }

    /// <summary>
    /// Only IDs 0 to 10 are present; any other ID makes the indexer throw KeyNotFoundException in
    /// SetLockerValuesByLockerID.
    /// </summary>
    Dictionary<int, GachaTier> LockerIDtoTierCorrelation = new Dictionary<int, GachaTier>()
    {
        {0,GachaTier.Bronze},
        {1,GachaTier.Silver},
        {2,GachaTier.Gold},
        {3,GachaTier.Bronze},
        {4,GachaTier.Bronze},
        {5,GachaTier.Bronze},
        {6,GachaTier.Gold},
        {7,GachaTier.Platinum},
        {8,GachaTier.Bronze},
        {9,GachaTier.Gold},
        {10,GachaTier.Platinum}
    };
    Dictionary<int, GachaTier> BagIDtoTierCorrelation = new Dictionary<int, GachaTier>()
    {
        {0,GachaTier.Bronze},
        {1,GachaTier.Silver},
        {2,GachaTier.Gold},
        {3,GachaTier.Platinum},
        {4,GachaTier.Bronze},
        {5,GachaTier.Bronze},
        {6,GachaTier.Gold},
        {7,GachaTier.Platinum},
        {8,GachaTier.Bronze},
        {9,GachaTier.Gold},
        {10,GachaTier.Platinum}
    };

    /// <summary>
    /// Writes through the properties only on change, so the material is touched just when an
    /// animated value moves; gachaMaterial must already exist from SetUpLockerMaterial or the
    /// setters throw NullReferenceException.
    /// </summary>
    private void Update()
    {
        if (chainsColorIntensityAnimated != chainsColorIntensity)
        {
            ChainsColorIntensity = chainsColorIntensityAnimated;   
        }
        if(fishEyeIntensityAnimated != fishEyeIntensity)
        {
            FishEyeIntensity = fishEyeIntensityAnimated;
        }
    }

    public void SetUpLockerMaterial(UIChestOpenScreen.GachaVisualMode gachaVisualsID)
    {
        switch (gachaVisualsID)
        {
            case UIChestOpenScreen.GachaVisualMode.LockerMode:
                // A new Material per call, so parameter changes stay on this locker and leave
                // Game.chestManager's material untouched; the door and all stage images share this
                // one instance.
                gachaMaterial = new Material(Game.chestManager._chestMaterial);
                lockerDoorImage.material = gachaMaterial;

                for (int i = 0; i < lockerStageImages.Length; i++)//setup the value for each element on the array
                {
                    lockerStageImages[i].material = gachaMaterial;
                }
                break;
            case UIChestOpenScreen.GachaVisualMode.BagMode:
                gachaMaterial = new Material(Game.chestManager._bagMaterial);
                bagImage.material = gachaMaterial;
                // As in the FishEyeIntensity setter, these are 0..1 UVs divided by texture size.
                reconstructUVSize = (bagImage.sprite.rect.xMax - bagImage.sprite.rect.xMin) / bagImage.sprite.texture.width;
                gachaMaterial.SetFloat("spriteSize", reconstructUVSize);
                gachaMaterial.SetFloat("spriteMinX", bagImage.sprite.rect.xMin / bagImage.sprite.texture.width);
                gachaMaterial.SetFloat("spriteMinY", bagImage.sprite.rect.yMin / bagImage.sprite.texture.height);
                break;
            // Any other mode leaves gachaMaterial as it was, which may still be null.
            default:
                break;
        }
    }
    public void Tap()
    {
        animator.SetTrigger("onTap");
    }

    public void SetVisualsByID(UIChestOpenScreen.GachaVisualMode gachaVisualsID, int lockerID)
    {
        switch (gachaVisualsID)
        {
            case UIChestOpenScreen.GachaVisualMode.LockerMode:
                SetLockerValuesByLockerID(lockerID);
                break;
            case UIChestOpenScreen.GachaVisualMode.BagMode:
                SetBagColorByBagID(lockerID);
                break;
            default:
                SetLockerValuesByLockerID(lockerID);
                break;
        }
    }

    public void SetLockerValuesByLockerID(int id)
    {
        SetLockerValuesByTier(LockerIDtoTierCorrelation[id]);
        // Hue is looked up by the raw ID rather than by the tier.
        gachaMaterial.SetFloat("_Hue", Game.chestManager.GetHueForLockerType(id));
    }

    public void SetLockerValuesByTier(GachaTier tier)
    {
        int tierIndex = (int)tier;
        //Stage values
        for (int i = 0; i < lockerStageImages.Length; i++)
        {
            lockerStageImages[i].sprite = lockerValues[tierIndex].stageSprites[i];
        }
        // After locker-mode setup, stage image 0's material is the shared gachaMaterial, so this
        // mask reaches the door and all stages; a tier without a mask clears any previous one.
        if (lockerValues[tierIndex].chainsMask != null)
        {
            lockerStageImages[0].material.SetTexture("_ChainsMask", lockerValues[tierIndex].chainsMask.texture);
        }
        else
        {
            lockerStageImages[0].material.SetTexture("_ChainsMask", null);
        }
        lockerDoorImage.sprite = lockerValues[tierIndex].doorSprite;
        //Lock values
        if (lockerValues[tierIndex].lockLower != null && lockerValues[tierIndex].lockUpper != null)
        {
            lockLowerPS.enabled = lockUpperPS.enabled = true;
            lockLowerPS.particleTexture = lockerValues[tierIndex].lockLower.texture;
            lockUpperPS.particleTexture = lockerValues[tierIndex].lockUpper.texture;
        }
        else
        {
            lockLowerPS.enabled = lockUpperPS.enabled = false;
        }

        foreach (ParticleSystem item in lockerParticlesWithDynamicColor)
        {
            ParticleSystem.MainModule main = item.main;
            // Takes the tier's RGB but keeps each system's own start alpha.
            Color primaryColor = lockerValues[tierIndex].color;
            primaryColor.a = main.startColor.color.a;
            main.startColor = primaryColor;
        }
        foreach (ParticleSystem item in lockerParticlesWithDynamicBursts)
        {
            ParticleSystem.EmissionModule emission = item.emission;
            // Only burst 0 is edited, so each listed system must have at least one burst.
            ParticleSystem.Burst burst = emission.GetBurst(0);
            // The cast to short drops any fraction, e.g. 12.7 becomes 12.
            burst.minCount = (short)lockerValues[tierIndex].burstEmissionMinMax.x;
            burst.maxCount = (short)lockerValues[tierIndex].burstEmissionMinMax.y;
            emission.SetBurst(0, burst);
        }
    }
    public void SetBagColorByBagID(int id)
    {
        // Same 0 to 10 ID range as the locker table, but IDs can map to different tiers, e.g. ID 3
        // is Platinum here and Bronze for lockers.
        int tierIndex = (int)BagIDtoTierCorrelation[id];
        gachaMaterial.SetColor("_Color", bagValues[tierIndex].baseColor);
        gachaMaterial.SetColor("_Recolor", bagValues[tierIndex].secondaryColor);
        gachaMaterial.SetFloat("_Hue", Game.chestManager.GetHueForLockerType(id));

        foreach (ParticleSystem item in bagParticlesWithDynamicColor)
        {
            ParticleSystem.MainModule main = item.main;
            // Bag particles follow the secondary colour, matching _Recolor, with their own alpha
            // kept.
            Color secondaryColor = bagValues[tierIndex].secondaryColor;
            secondaryColor.a = main.startColor.color.a;
            main.startColor = secondaryColor;
        }
        foreach (ParticleSystem item in bagParticlesWithDynamicBursts)
        {
            ParticleSystem.EmissionModule emission = item.emission;
            ParticleSystem.Burst burst = emission.GetBurst(0);
            burst.minCount = (short)bagValues[tierIndex].burstEmissionMinMax.x;
            burst.maxCount = (short)bagValues[tierIndex].burstEmissionMinMax.y;
            emission.SetBurst(0, burst);
        }
    }

    //Event for opening event in sequence
    public Action OnGachaOpened;
    /// <summary>
    /// Invokes the callback but leaves it subscribed, unlike LockerOpenedState, which clears it
    /// after calling.
    /// </summary>
    public void OnLockerOpenedEvent()
    {
        if (OnGachaOpened != null)
        {
            OnGachaOpened.Invoke();
        }
    }
}
