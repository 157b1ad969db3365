/*
 * Leaves the leaderboard on a button press or Escape. After a finished match it opens the result
 * screen in the leaderboard's place; otherwise it hides the top bar.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class GameOverContinueBtn : MonoBehaviour
{
    Button btn;

    void Awake()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            GoBack();
        });
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack();
            // Stops Update, so later Escape presses are ignored until the component is enabled
            // again. The button listener keeps working regardless.
            enabled = false;
        }
    }

    void GoBack()
    {
        if (NetworkManager.matchOver)
        {
            ResultScreen.Instance.gameObject.SetActive(true);
            GameLeaderboard.Instance.gameObject.SetActive(false);
        }
        else if (TopBar.Instance)
        {
            TopBar.Instance.Hide();
        }
    }
}
