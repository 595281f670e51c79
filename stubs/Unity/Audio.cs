// Stand-in for Unity's audio types (UnityEngine): an AudioSource is plain data (clip, volume,
// pitch, loop, playOnAwake) and Play/Stop only flip isPlaying; an AudioClip is a name and a length
// in samples. Nothing is heard.
using System;

namespace UnityEngine
{
    /// <summary>A sound asset: its name and its length, from its samples and frequency.</summary>
    public class AudioClip : Object
    {
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;

        private AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("An audio clip needs a non-negative length, channels and a positive frequency.");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }

        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }

        /// <summary>The clip's length in seconds.</summary>
        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; }
        }
    }

    /// <summary>
    /// A sound emitter, plain data. volume is kept within [0, 1] and pitch within [-3, 3].
    /// Play starts it (when it has a clip) and Stop ends it; playback time is not simulated.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;

        [SerializeField]
        private float m_Volume = 1f;

        [SerializeField]
        private float m_Pitch = 1f;

        [SerializeField]
        private bool m_Loop;

        [SerializeField]
        private bool m_PlayOnAwake = true;

        [NonSerialized]
        private bool m_Playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Math.Max(0f, Math.Min(1f, value)); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = Math.Max(-3f, Math.Min(3f, value)); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            m_Playing = m_Clip != null;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
