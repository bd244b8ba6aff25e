/*
 * Plays background music at random from two clips and follows the music setting. On start it reads
 * the MUSIC_OFF preference, where any non-zero value means off. Later changes come through
 * SettingsDidChange, which reads Game.instance.IsMusicEnabled instead of the preference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    public bool IsPlayMusic;

    public AudioSource AudioSource;
    public AudioClip TruePotentialAudioClip;
    public AudioClip TheWillAudioClip;

    private void Start()
    {
        int musicOffValue = PlayerPrefs.GetInt("MUSIC_OFF", 0);
        IsPlayMusic = (musicOffValue == 0);

        if (IsPlayMusic)
        {
            StartMusic();
        }
    }

    public void SettingsDidChange(SettingsMenu.SettingsChangeEvent changeEvent)
    {
        // Ignores every change type other than Music.
        if (changeEvent.SettingsChangeType == SettingsMenu.SettingsChangeEvent.SettingsChange.Music)
        {
            IsPlayMusic = Game.instance.IsMusicEnabled;
            if (IsPlayMusic)
            {
                PlaySong();
            }
            else
            {
                StopSong();
            }
        }
    }

    public void StartMusic()
    {
        if (IsPlayMusic)
        {
            PlaySong();
        }
    }

    public void FadeOutMusic()
    {
        if (!AudioSource.isPlaying)
        {
            return;
        }

        // Unlike StopSong, this leaves the clip assigned and does not touch IsPlayMusic.
        AudioSource.FadeOut(2f);
    }

    private void PlaySong()
    {
        // Skips while already playing, so turning music on again keeps the current clip instead of
        // picking a new one.
        if (AudioSource.isPlaying)
        {
            return;
        }

        AudioSource.clip = GetAudioClipToPlay();
        AudioSource.Play();
    }

    private void StopSong()
    {
        if (!AudioSource.isPlaying)
        {
            return;
        }

        AudioSource.clip = null;
        AudioSource.Stop();
    }

    private AudioClip GetAudioClipToPlay()
    {
        // The integer overload excludes the upper bound, so the result is 0 or 1, giving each clip
        // an even chance.
        int randomIndex = UnityEngine.Random.Range(0, 2);
        if (randomIndex == 1)
        {
            return this.TruePotentialAudioClip;
        }
        return this.TheWillAudioClip;
    }
}
