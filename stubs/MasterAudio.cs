// Stand-in for the MasterAudio plug-in (DarkTonic): PlaySound starts a voice (variation) of the
// named sound, up to 4 voices a sound, with its volume times the master volume and its pitch;
// a voice plays until Stop. Each sound started, and each playing voice stopped ("sound: NAME stop"),
// is recorded for the host ("sound: ...").
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        private const int k_voicesPerSound = 4;

        private static MasterAudio s_instance;
        private static readonly Dictionary<string, List<SoundGroupVariation>> s_voices = new Dictionary<string, List<SoundGroupVariation>>();
        private static long s_startCount;

        public static float MasterVolumeLevel { get; set; } = 1f;
        public static float PlaylistMasterVolume { get; set; } = 1f;

        private void Awake()
        {
            if (s_instance == null) s_instance = this;
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this)) s_instance = null;
        }

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null)
        {
            List<SoundGroupVariation> voices;
            // Any name creates a new sound with its own voices in this stub. The real MasterAudio
            // plays only sound groups set up in its scene and reports a failure for an unknown
            // name.
            if (!s_voices.TryGetValue(sType, out voices))
            {
                voices = new List<SoundGroupVariation>();
                s_voices[sType] = voices;
            }
            voices.RemoveAll(v => v == null);

            SoundGroupVariation voice = null;
            foreach (SoundGroupVariation v in voices)
            {
                if (!v.IsPlaying) { voice = v; break; }
            }
            if (voice == null && voices.Count < k_voicesPerSound)
            {
                GameObject go = new GameObject(sType);
                if (s_instance != null) go.transform.SetParent(s_instance.transform, false);
                voice = go.AddComponent<SoundGroupVariation>();
                go.AddComponent<AudioSource>();
                voices.Add(voice);
            }
            if (voice == null)
            {
                voice = voices[0];
                foreach (SoundGroupVariation v in voices)
                {
                    if (v.m_startOrder < voice.m_startOrder) voice = v;
                }
            }

            float volume = volumePercentage * MasterVolumeLevel;
            float actualPitch = pitch ?? 1f;
            voice.Play(volume, actualPitch, ++s_startCount);
            EngineHost.Record("sound", sType + " vol=" + volume.ToString("F2", CultureInfo.InvariantCulture)
                + " pitch=" + actualPitch.ToString("F2", CultureInfo.InvariantCulture));
            return new PlaySoundResult(voice);
        }

        internal static void ResetStatics()
        {
            s_instance = null;
            s_voices.Clear();
            s_startCount = 0;
            MasterVolumeLevel = 1f;
            PlaylistMasterVolume = 1f;
        }
    }

    public class PlaySoundResult
    {
        internal PlaySoundResult(SoundGroupVariation actingVariation) { ActingVariation = actingVariation; }

        public SoundGroupVariation ActingVariation { get; private set; }
    }

    /// <summary>One voice of a sound: a GameObject with an AudioSource.</summary>
    public class SoundGroupVariation : MonoBehaviour
    {
        private AudioSource m_audio;
        private bool m_isPlaying;
        internal long m_startOrder;

        public AudioSource VarAudio
        {
            get
            {
                if (m_audio == null) m_audio = GetComponent<AudioSource>();
                return m_audio;
            }
        }

        public bool IsPlaying { get { return m_isPlaying; } }

        internal void Play(float volume, float pitch, long startOrder)
        {
            // The AudioSource gets its volume, pitch and start time but is never told to play, so
            // no clip sounds here. The real variation starts its clip.
            AudioSource source = VarAudio;
            source.volume = volume;
            source.pitch = pitch;
            source.time = 0f;
            if (source.isPaused) source.UnPause();
            m_isPlaying = true;
            m_startOrder = startOrder;
        }

        public void AdjustVolume(float volume)
        {
            VarAudio.volume = volume;
        }

        public void Stop(bool stopEndDetection = false, bool skipLinked = false, bool updateQueue = true)
        {
            // Only the flag and the record change; the AudioSource is left as it is, whereas the
            // real Stop halts the clip.
            if (m_isPlaying) EngineHost.Record("sound", gameObject.name + " stop");
            m_isPlaying = false;
        }
    }
}
