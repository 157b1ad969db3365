using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The kill feed and match notifications (joins, leaves, nukes). Each entry is a copy of a
/// template row under the container; the oldest go when there are too many or their time is up.
/// </summary>
public class MatchNotification : MonoBehaviour
{
    public static MatchNotification Instance;

    [Header("Match Notification")]
    [SerializeField]
    private Transform container;
    [SerializeField]
    private GameObject lineTemplate;           // children: 0 killer Text, 1 weapon Image, 2 victim Text
    [SerializeField]
    private GameObject notificationTemplate;   // holds a Text
    [SerializeField]
    private int maxEntries = 5;
    [SerializeField]
    private float entryTime = 5f;

    private List<GameObject> entries = new List<GameObject>();
    private List<float> endTimes = new List<float>();

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        while (entries.Count > 0 && (!entries[0] || Time.time >= endTimes[0]))
            RemoveOldest();
    }

    public void AddLine(string killer, string victim, byte weaponId)
    {
        GameObject line = AddEntry(lineTemplate);
        line.transform.GetChild(0).GetComponent<Text>().text = killer;
        line.transform.GetChild(1).GetComponent<Image>().sprite = UISpriteManager.Instance.sprites.GetWeapon((WeaponType)weaponId);
        line.transform.GetChild(2).GetComponent<Text>().text = victim;
    }

    public void AddNotification(string text)
    {
        AddEntry(notificationTemplate).GetComponentInChildren<Text>().text = text;
    }

    GameObject AddEntry(GameObject template)
    {
        if (entries.Count >= maxEntries)
            RemoveOldest();
        GameObject go = Instantiate(template, container) as GameObject;
        go.SetActive(true);
        entries.Add(go);
        endTimes.Add(Time.time + entryTime);
        return go;
    }

    void RemoveOldest()
    {
        if (entries[0])
            Destroy(entries[0]);
        entries.RemoveAt(0);
        endTimes.RemoveAt(0);
    }
}
