/*
 * Two parallel lists, the spawned emoji objects and their end times, are kept index-aligned by
 * every add and remove. PlayEmoji spawns a copy under a container. Update drops entries whose time
 * has run out or whose object was destroyed elsewhere, while StopEmoji and StopAll remove them
 * early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows emojis inside containers (a life bar's emoji slot or the final screen's) for a few
/// seconds.
/// </summary>
public class EmojiManager : MonoBehaviour
{
    public static EmojiManager Instance;

    [Header("Emoji Manager")]
    [SerializeField]
    private GameObject emojiPrefab;   // holds an Image
    [SerializeField]
    private Sprite[] emojis;          // indexed by emoji id
    [SerializeField]
    private float duration = 3f;

    private List<GameObject> shown = new List<GameObject>();
    private List<float> endTimes = new List<float>();

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        // Walking backwards keeps the remaining indexes valid while RemoveAt shifts later entries
        // down.
        for (int i = shown.Count - 1; i >= 0; i--)
        {
            if (!shown[i] || Time.time >= endTimes[i])
                Remove(i);
        }
    }

    public void PlayEmoji(byte id, Transform container)
    {
        GameObject go = Instantiate(emojiPrefab, container) as GameObject;
        go.transform.localPosition = Vector3.zero;
        // An id past the sprite array gives a null sprite rather than an out-of-range error.
        go.GetComponent<Image>().sprite = id < emojis.Length ? emojis[id] : null;
        go.SetActive(true);
        shown.Add(go);
        endTimes.Add(Time.time + duration);
    }

    public void StopEmoji(Transform container)
    {
        for (int i = shown.Count - 1; i >= 0; i--)
        {
            // Entries whose object is already destroyed are dropped too, since Unity's bool test
            // treats them as null.
            if (!shown[i] || shown[i].transform.parent == container)
                Remove(i);
        }
    }

    public void StopAll()
    {
        for (int i = shown.Count - 1; i >= 0; i--)
            Remove(i);
    }

    void Remove(int i)
    {
        if (shown[i])
            Destroy(shown[i]);
        shown.RemoveAt(i);
        endTimes.RemoveAt(i);
    }
}
