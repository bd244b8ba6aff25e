using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// The SFX values the code uses are in SFX.cs; this older list stays out of the build.
#if false
public enum SFX
{
    MULLIGAN = 0,
    CLICK,
    GOAL_LOST,
    GOAL_WON,
    FOOTSTEP,
    WHISTLE,
    JERSEY_SMACK,
    FOULPLAY,
    THROWIN,
    DRIBBLE,
    COINS_SPENT,
    COINS_EARN,
    DIAMONDS_SPENT,
    DIAMONDS_EARN,
    PACKOPEN,
    NEW_UNLOCK,
    STADIUM_SELECT,
    TREASURE_CHEST_OPEN,
    CARD_DROP,
    AD_CLICK,
    NEW_BOOST,
    NEW_MAP,
    PLAYER_PLAYBACK,
    UPGRADE_BTN_CLICK,
    UPGRADE_FILLED_BOOST_UP,
    SIGNING_BEING_OFFERED,
    SIGNING_ACCEPTED,
    SIGNING_REJECTED,
	WELCOME_CHEST,
    WELCOME_CHEST_MAX_OPEN
};
#endif

[System.Serializable]
public class SoundPool
{    
    protected int _nextIdx = 0;    
    // fields
    public List<AudioClip>  _sounds = new List<AudioClip>();

    public AudioClip GetNextClip()
    {
        if (_sounds.Count > 0)
        {
            AudioClip clip = _sounds[_nextIdx];
            _nextIdx = ++_nextIdx % _sounds.Count;
            return clip;
        }

        return null;
    }  

    // chooses a random
    public AudioClip GetRandomClip()
    {
        if (_sounds.Count > 0)
        {
            AudioClip clip = _sounds[_nextIdx];
            _nextIdx = Random.Range(0, _sounds.Count);            
            return clip;
        }

        return null;
    }       
}

[System.Serializable]
public class SoundManager : MonoBehaviour
{    
    protected AudioSource _musicSource;
    
    protected AudioSource _sfxSource;
    
    protected AudioSource _dittySource;    

    public AudioClip      _gameMusicClip;    

    public AudioClip      _gameOverMusicClip;

    public AudioClip      _feMusicClip;

    [SerializeField, HideInInspector]
    protected List<SoundPool> _sfxList = new List<SoundPool>();

    protected static SoundManager _instance = null;	

    public List<AudioClip>     _ditties = new List<AudioClip>();

    public static SoundManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundManager>();

                // make sure it's get initialize
                if( _instance != null )
                    _instance.Init();
            }

            return _instance;
        }
    }

    public List<SoundPool>   sfxList
    {
        get
        {
            return _sfxList;
        }
    }

    protected void Awake()
    {        
        Init();
    }
        
    public void Init()
    {
        if (_musicSource == null)
        {
            _musicSource = gameObject.AddComponent<AudioSource>();
        }

        if (_sfxSource == null)
        {
            _sfxSource = gameObject.AddComponent<AudioSource>();           
        }

        if (_dittySource == null)
        {
            _dittySource = gameObject.AddComponent<AudioSource>();

        }
    }

    // play bg music
    public static void PlayGameMusic()
    {
        instance.PlayGameMusic_Internal();
    }
    
    public void PlayGameMusic_Internal()
    {
        if (!Game.instance.IsMusicEnabled)
            return;
        
        _musicSource.clip = _gameMusicClip;
        _musicSource.loop = true;
        _musicSource.Play(); 
    }


    // Play GameOver Music
    public void PlayGameOverMusic()
    {
        instance.PlayGameOverMusic_Internal();
    }

    public void PlayGameOverMusic_Internal()
    {
        if (!Game.instance.IsMusicEnabled)
            return;

        _musicSource.clip = _gameOverMusicClip;
        _musicSource.loop = true;
        _musicSource.Play();
    }

    // Play front-end Music
    public void PlayFEMusic()
    {
        instance.PlayFEMusic_Internal();
    }

    public void PlayFEMusic_Internal()
    {
        if (!Game.instance.IsMusicEnabled)
            return;

        _musicSource.clip = _feMusicClip;
        _musicSource.loop = true;
        _musicSource.Play();
    }

    public void PlaySequentialAudio(List<AudioClip> sequentialAudio)
    {
        if (!Game.instance.IsSoundEnabled)
            return;

        StartCoroutine(PlaySequentialAudio_Internal(sequentialAudio));
    }

    public void PlayRandomDitty()
    {
        if (!Game.instance.IsMusicEnabled)
            return;

        if (!_dittySource.isPlaying)
        {
            _dittySource.clip = _ditties[Random.Range(0, _ditties.Count)];
            _dittySource.Play();
        }
    }    

    // Play of list of sequential audios in a continuous loop
    protected IEnumerator PlaySequentialAudio_Internal(List<AudioClip> sequentialAudio)
    {                          
        int clipIdx = 0;
        while (Game.instance.IsSoundEnabled)
        {
            _musicSource.clip = sequentialAudio[clipIdx];
            _musicSource.Play();
			yield return new WaitForSecondsRealtime(_musicSource.clip.length);
			clipIdx++;

            if (clipIdx >= sequentialAudio.Count)
            {
                clipIdx = 0;
            }
        }      
    }

    // only 1 time play    
    public static void PlaySFXinSecs(SFX sfxID, float delay, float volumeScale = 1.0f) 
    {
        if (!Game.instance.IsSoundEnabled)
            return;

        instance.PlaySFXinSecs_Internal(sfxID, delay, volumeScale);        
    }

    protected void PlaySFXinSecs_Internal(SFX sfxID, float delay, float volumeScale = 1.0f)
    {
        StartCoroutine(PlaySFXinSecs_Coroutine(sfxID, delay, volumeScale));
    }
   
    protected IEnumerator PlaySFXinSecs_Coroutine(SFX sfxID, float delay, float volumeScale = 1.0f)
    {
        yield return new WaitForSeconds(delay);

        PlaySFX(sfxID, volumeScale);
    }

    public static float PlaySFX(SFX sfxID, float volumeScale = 1.0f)
    {
        if (!Game.instance.IsSoundEnabled)
            return 0;

        return instance.PlaySFX_Internal(sfxID, volumeScale);        
    }

    public float PlaySFX_Internal(SFX sfxID, float volumeScale = 1.0f)
    {
        if (GetSoundPool(sfxID) != null)
        {
            AudioClip armedClip = GetSoundPool(sfxID).GetRandomClip();
            if (armedClip == null)
                return 0;
            
            _sfxSource.PlayOneShot(armedClip, volumeScale);       
            
            return armedClip.length;
        }
		
        return 0;
    }

    public static void PlayAudioClip(AudioClip clip)
    {
        if (!Game.instance.IsSoundEnabled)
            return;

        if (clip != null)
            instance._sfxSource.PlayOneShot(clip);
    }

    public static void PlayRandomAudioClip(List<AudioClip> clips)
    {
        if (clips.Count > 0)
        {
            PlayAudioClip(clips[Random.Range(0, clips.Count)]);
        }
    }   

    public SoundPool GetSoundPool(SFX sfxID)
    {
        return sfxList[(int)sfxID];
    }
}
