using System.Collections;
using UnityEngine;

/// <summary>
/// Background music. Change fades the current track out before the new one starts; Play starts a
/// track at once, and a track played once gives way to the one it interrupted when it ends.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicScript : MonoBehaviour
{
    public static MusicScript Instance;

    [Header("Music")]
    [SerializeField]
    private AudioClip[] tracks;   // indexed by Track
    [SerializeField]
    private float fadeTime = 1f;
    [SerializeField]
    private float volume = 1f;

    [HideInInspector]
    public Track currentTrack = Track.none;

    private AudioSource source;

    void Awake()
    {
        Instance = this;
        source = GetComponent<AudioSource>();
    }

    public void Change(Track track)
    {
        if (track == currentTrack)
            return;
        StopAllCoroutines();
        currentTrack = track;
        StartCoroutine(FadeTo(track));
    }

    public void Play(Track track, bool once)
    {
        StopAllCoroutines();
        Track interrupted = currentTrack;
        StartTrack(track, !once);
        if (once && interrupted != track)
            StartCoroutine(ResumeAfter(interrupted));
    }

    IEnumerator FadeTo(Track track)
    {
        while (source.isPlaying && source.volume > 0f)
        {
            source.volume -= volume * Time.deltaTime / fadeTime;
            yield return null;
        }
        StartTrack(track, true);
    }

    IEnumerator ResumeAfter(Track track)
    {
        while (source.isPlaying)
            yield return null;
        StartTrack(track, true);
    }

    void StartTrack(Track track, bool loop)
    {
        currentTrack = track;
        source.Stop();
        int i = (int)track;
        if (track == Track.none || tracks == null || i >= tracks.Length)
            return;
        source.clip = tracks[i];
        source.loop = loop;
        source.volume = volume;
        source.Play();
    }
}
