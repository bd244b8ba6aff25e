/*
 * Adds a FadeOut extension for AudioSource. It runs a coroutine on a MonoBehaviour on the same
 * GameObject that lowers the volume linearly to zero over the given seconds, then stops playback
 * and restores the starting volume.
 */
using System.Collections;

namespace UnityEngine
{
    public static class AudioSourceExtensions
    {
        public static void FadeOut(this AudioSource a, float duration)
        {
            a.GetComponent<MonoBehaviour>().StartCoroutine(FadeOutCore(a, duration));
        }

        static IEnumerator FadeOutCore(AudioSource a, float duration)
        {
            var startVolume = a.volume;

            while (a.volume > 0)
            {
                // Start volume 1, duration 2, 60 fps removes about 0.0083 per frame, reaching zero
                // after roughly 2 s.
                a.volume -= startVolume * Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }

            a.Stop();
            a.volume = startVolume;
        }
    }
}
