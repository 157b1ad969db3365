// Stand-in for UnityEngine (audio): AudioClip, AudioSource (records what it was asked; no sound).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;

        // What the code asked for, in order (host/test inspection).
        [NonSerialized] public List<AudioClip> played = new List<AudioClip>();
        [NonSerialized] public float time;
        bool playing;
        float delay;

        public bool isPlaying => playing && delay <= 0f;

        public void Play() { Play(0f); }
        public void Play(ulong delaySamples) { Play(delaySamples / 44100f); }

        void Play(float seconds)
        {
            playing = true;
            time = 0f;
            delay = seconds;
            played.Add(clip);
        }

        public void Stop() { playing = false; time = 0f; delay = 0f; }

        internal override void EngineUpdate()
        {
            // Playback advances by the scaled Time.deltaTime, so it pauses and speeds up with
            // Time.timeScale, unlike Unity's audio, which runs on its own clock.
            float dt = Time.deltaTime;
            if (!playing) return;
            if (delay > 0f) { delay -= dt; return; }
            time += dt * Math.Abs(pitch);
            float len = clip != null ? clip.length : 0f;
            if (time < len) return;
            if (loop && len > 0f) time %= len;
            else Stop();
        }
    }
}
