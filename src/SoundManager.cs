using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds by name: 2D sounds for the UI, 3D sounds at a world position, and
/// looping 3D sounds whose source the caller keeps, stops and moves. Sources come from a pool of
/// child objects that grows when every source is busy.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [System.Serializable]
    public class Sound
    {
        public SoundName name;
        public AudioClip clip;
    }

    public static SoundManager Instance;

    [Header("Sound Manager")]
    [SerializeField]
    private Sound[] sounds;
    [SerializeField]
    private int poolSize = 8;

    private Dictionary<SoundName, AudioClip> clips = new Dictionary<SoundName, AudioClip>();
    private List<AudioSource> pool = new List<AudioSource>();

    void Awake()
    {
        Instance = this;
        for (int i = 0; i < sounds.Length; i++)
            clips[sounds[i].name] = sounds[i].clip;
        for (int i = 0; i < poolSize; i++)
            AddSource();
    }

    /// <summary>
    /// Plays a 2D sound; the delay is in samples (44100 a second), as AudioSource.Play takes it.
    /// </summary>
    public void Play(SoundName name, ulong delay = 0)
    {
        AudioSource source = GetSource(name, transform.position, false);
        source.spatialBlend = 0f;
        source.Play(delay);
    }

    public void Play3D(SoundName name, Vector3 pos, ulong delay = 0)
    {
        AudioSource source = GetSource(name, pos, false);
        source.spatialBlend = 1f;
        source.Play(delay);
    }

    /// <summary>
    /// The returned source loops until the caller stops it, so the pool does not reuse it before.
    /// </summary>
    public AudioSource Play3DLoop(SoundName name, Vector3 pos, ulong delay)
    {
        AudioSource source = GetSource(name, pos, true);
        source.spatialBlend = 1f;
        source.Play(delay);
        return source;
    }

    AudioSource GetSource(SoundName name, Vector3 pos, bool loop)
    {
        AudioSource source = null;
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] && !pool[i].isPlaying)
            {
                source = pool[i];
                break;
            }
        }
        if (source == null)
            source = AddSource();
        AudioClip clip;
        clips.TryGetValue(name, out clip);
        source.clip = clip;
        source.loop = loop;
        source.transform.position = pos;
        return source;
    }

    AudioSource AddSource()
    {
        GameObject go = new GameObject("Sound" + pool.Count);
        go.transform.SetParent(transform);
        AudioSource source = go.AddComponent<AudioSource>();
        pool.Add(source);
        return source;
    }
}
