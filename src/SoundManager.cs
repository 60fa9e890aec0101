/*
 * Keeps one SoundManager alive across scene loads and plays sound effects through audioSource.
 * PlaySoundWithType plays the first soundList entry whose type matches, at that entry's volume;
 * when no entry matches, nothing plays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alritix.AOM
{
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager _instance;

        public List<SoundDictionary> soundList = new List<SoundDictionary>();
        public AudioSource audioSource;

        public static SoundManager Instance { get { return _instance; } }

        private void Awake()
        {
            // The latest Awake wins, so Instance points to the newest SoundManager.
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void PlaySoundWithType(SoundType type)
        {
            foreach (SoundDictionary sound in soundList)
            {
                if (sound.type == type)
                {
                    audioSource.PlayOneShot(sound.audio, sound.volume);
                    return;
                }
            }
        }
    }
}
