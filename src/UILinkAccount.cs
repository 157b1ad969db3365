/*
 * Runs a step-by-step account-linking popup in which SetOption rewrites the text, rebinds the
 * buttons and toggles the controls for each step. Enabling always restarts at Start. Button
 * handlers move between steps according to the profile's linked state. OldDevice shows the stored
 * link code or generates one and re-enters itself. NewDevice checks the typed code and logs in
 * with it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UILinkAccount : MonoBehaviour
{
    [Header("UI Link Account")]
    [SerializeField]
    private Button topButton;
    [SerializeField]
    private Button downButton;
    [SerializeField]
    private Text descText;
    [SerializeField]
    private InputField inputText;
    [SerializeField]
    private GameObject secondaryDescText;

    private void OnEnable()
    {
        SetOption(LinkAccountOption.Start);
    }

    /// <summary>
    /// Each case clears the button's listeners before adding its own, so re-entering a step never
    /// stacks handlers. Apart from OldDevice's generating branch, each case sets the visibility of
    /// both buttons, the input field and the secondary text.
    /// </summary>
    private void SetOption(LinkAccountOption op)
    {
        switch (op)
        {
            case LinkAccountOption.Start:

                topButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("Popup/OldDevice");
                // RemoveAllListeners removes only listeners added from code; listeners set up in
                // the inspector still fire.
                topButton.onClick.RemoveAllListeners();
                topButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(SoundName.button_click, 0);

                    // Not being socially linked is checked first, then whether linking with
                    // another account is allowed.
                    if (!MyProfile.Instance.SocialLinked)
                    {
                        SetOption(LinkAccountOption.NotLoggedIn);
                    }
                    else if (!MyProfile.Instance.canLinkWithOther)
                    {
                        SetOption(LinkAccountOption.AlreadyLinked);
                    }
                    else
                    {
                        SetOption(LinkAccountOption.OldDevice);
                    }
                });
                topButton.gameObject.SetActive(true);

                downButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("Popup/NewDevice");
                downButton.onClick.RemoveAllListeners();
                downButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(SoundName.button_click, 0);

                    if (!MyProfile.Instance.SocialLinked)
                    {
                        SetOption(LinkAccountOption.NotLoggedIn);
                    }
                    else
                    {
                        SetOption(LinkAccountOption.NewDevice);
                    }
                });
                downButton.gameObject.SetActive(true);

                descText.text = LocalizationManager.GetTermTranslation("Popup/LinkStart");
                secondaryDescText.SetActive(false);
                inputText.gameObject.SetActive(false);

                break;

            case LinkAccountOption.NotLoggedIn:

                // These fill the SyncFirst term's placeholders: service is argument 0 and platform
                // is argument 1.
                string platform = "Android";
                string service = "Google+";
                descText.text = string.Format(LocalizationManager.GetTermTranslation("Popup/SyncFirst"), service, platform);
                topButton.gameObject.SetActive(false);

                downButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("OK");
                downButton.onClick.RemoveAllListeners();
                downButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(SoundName.button_click, 0);
                    gameObject.SetActive(false);
                });
                downButton.gameObject.SetActive(true);

                secondaryDescText.SetActive(false);
                inputText.gameObject.SetActive(false);

                break;

            case LinkAccountOption.AlreadyLinked:

                descText.text = LocalizationManager.GetTermTranslation("Popup/AlreadyLinked");
                topButton.gameObject.SetActive(false);

                downButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("OK");
                downButton.onClick.RemoveAllListeners();
                downButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(SoundName.button_click, 0);
                    gameObject.SetActive(false);
                });
                downButton.gameObject.SetActive(true);

                secondaryDescText.SetActive(false);
                inputText.gameObject.SetActive(false);

                break;

            case LinkAccountOption.OldDevice:

                // A stored code is shown at once with an OK button that closes the popup.
                if (!string.IsNullOrEmpty(MyProfile.customLinkId))
                {
                    descText.text = string.Format(LocalizationManager.GetTermTranslation("Popup/YourCode"), MyProfile.customLinkId);
                    topButton.gameObject.SetActive(false);

                    downButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("OK");
                    downButton.onClick.RemoveAllListeners();
                    downButton.onClick.AddListener(() =>
                    {
                        SoundManager.Instance.Play(SoundName.button_click, 0);
                        gameObject.SetActive(false);
                    });
                    downButton.gameObject.SetActive(true);

                    secondaryDescText.SetActive(false);
                    inputText.gameObject.SetActive(false);
                }
                else
                {
                    // Shows the waiting overlay while a code is generated. The callback clears the
                    // waiting flag and re-enters OldDevice, which shows the code if one is now
                    // stored or else generates again.
                    UIManager.Instance.ShowWaitingOverlay();

                    MyProfile.Instance.GenerateCustomLink(() =>
                    {
                        MyProfile.Instance.waiting = false;
                        SetOption(LinkAccountOption.OldDevice);
                    });
                }

                break;

            case LinkAccountOption.NewDevice:

                inputText.gameObject.SetActive(true);
                // The field is emptied each time this step is entered, so earlier input is not
                // reused.
                inputText.text = string.Empty;

                descText.text = LocalizationManager.GetTermTranslation("Popup/EnterTheCode");
                secondaryDescText.SetActive(true);
                topButton.gameObject.SetActive(false);

                downButton.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("OK");
                downButton.onClick.RemoveAllListeners();
                downButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance.Play(SoundName.button_click, 0);

                    // Only a code that passes ValidateCustomId is used to log in; the popup stays
                    // open after the call.
                    if (Utils.ValidateCustomId(inputText.text))
                    {
                        MyProfile.Instance.LoginWithThisCustomId(inputText.text);
                    }
                    else
                    {
                        // Unlike the other texts, this message is not localized; it appears at the
                        // input field's position, with 2.0f passed as the last argument.
                        UIPopupManager.Instance.ShowPopupMini("Wrong Code", inputText.transform.position, 2.0f);
                    }
                });
                downButton.gameObject.SetActive(true);

                break;

            default:
                break;
        }
    }
}
