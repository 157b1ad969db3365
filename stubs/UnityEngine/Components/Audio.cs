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
        bool playing, paused;
        float delay, oneShotLeft;

        public bool isPlaying => (playing && !paused && delay <= 0f) || oneShotLeft > 0f;

        public void Play() { Play(0f); }
        public void Play(ulong delaySamples) { Play(delaySamples / 44100f); }

        void Play(float seconds)
        {
            playing = true;
            paused = false;
            time = 0f;
            delay = seconds;
            played.Add(clip);
        }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            played.Add(oneShot);
            if (oneShot != null) oneShotLeft = Math.Max(oneShotLeft, oneShot.length);
        }

        public void Stop() { playing = paused = false; time = 0f; delay = 0f; }
        public void Pause() { paused = true; }

        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime;
            if (oneShotLeft > 0f) oneShotLeft -= dt * Math.Abs(pitch);
            if (!playing || paused) return;
            if (delay > 0f) { delay -= dt; return; }
            time += dt * Math.Abs(pitch);
            float len = clip != null ? clip.length : 0f;
            if (time < len) return;
            if (loop && len > 0f) time %= len;
            else Stop();
        }
    }
}
