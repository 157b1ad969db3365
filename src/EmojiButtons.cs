using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match emoji buttons. A press records which emoji was chosen; the local vehicle sends it
/// to everyone and clears chatPress.
/// </summary>
public class EmojiButtons : MonoBehaviour
{
    public static EmojiButtons Instance;

    [Header("Emoji Buttons")]
    [SerializeField]
    private Button[] buttons;   // button i sends emoji i

    [HideInInspector]
    public bool chatPress;
    [HideInInspector]
    public int emojiId;

    void Awake()
    {
        Instance = this;
        for (int i = 0; i < buttons.Length; i++)
        {
            int id = i;
            buttons[i].onClick.AddListener(() =>
            {
                SoundManager.Instance.Play(SoundName.button_click);
                emojiId = id;
                chatPress = true;
            });
        }
    }
}
