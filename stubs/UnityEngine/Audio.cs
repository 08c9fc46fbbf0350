// Stand-in for the Unity engine's audio components (AudioSource, AudioListener): nothing is heard; a source
// plays its clip in real time (times its pitch), so isPlaying and time advance each frame and it stops at
// the clip's end unless it loops. A placeholder clip has length 0 unless set, so it ends at once.
using System;

namespace UnityEngine
{
    public partial class AudioSource : Behaviour, IEngineTick
    {
        [SerializeField] AudioClip m_clip;
        [SerializeField] float m_volume = 1f;
        [SerializeField] float m_pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        float m_time;
        bool m_playing, m_started;

        public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_pitch; } set { m_pitch = value; } }
        public bool isPlaying { get { return m_playing; } }

        float Length { get { return m_clip != null ? m_clip.length : 0f; } }

        /// <summary>Playback position in seconds, within the clip.</summary>
        public float time { get { return m_time; } set { m_time = Mathf.Clamp(value, 0f, Length); } }

        /// <summary>Plays the clip from the current position (0 after a Stop or the clip's end).</summary>
        public void Play()
        {
            m_started = true;
            if (m_clip == null) return;
            if (m_time >= Length) m_time = 0f;
            m_playing = Length > 0f;
        }
        public void Pause() { m_playing = false; }
        public void Stop() { m_playing = false; m_time = 0f; }

        void IEngineTick.Tick()
        {
            if (!m_started)
            {
                m_started = true;
                if (playOnAwake && m_clip != null) Play();
            }
            if (!m_playing) return;
            float length = Length;
            m_time += Time.unscaledDeltaTime * Math.Abs(m_pitch);
            if (m_time < length) return;
            if (loop && length > 0f) m_time %= length;
            else Stop();
        }
    }

    public partial class AudioListener : Behaviour { }
}
