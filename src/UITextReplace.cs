/*
 * Fills the attached Text with a value chosen by the serialized replaceType, mostly statistics
 * read from MyProfile.Instance.profile. Awake caches the Text component so that OnEnable can
 * rewrite it each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UITextReplace : MonoBehaviour {

    [Header("UI Text Replace")]
    [SerializeField] TextReplaceType replaceType;
    [SerializeField] string suffix;

    string str;

    Text text;

    void Awake() {
        text = GetComponent<Text>();
    }

    void OnEnable() {
        ReplaceText();
    }

    /// <summary>
    /// Each case sets str, and any replaceType without its own case falls to default and shows
    /// "undefined".
    /// </summary>
    void ReplaceText() {
        switch (replaceType) {

            // Base
            case TextReplaceType.Medals_Normal:
                // The medal and legion score cases write fixed text and read nothing from the
                // profile.
                str = "999,999";
                break;
            case TextReplaceType.Legion_Score:
                str = "999";
                break;
            case TextReplaceType.Medals_Silver:
            case TextReplaceType.Medals_Bronze:
            case TextReplaceType.Medals_Gold:
            case TextReplaceType.Medals_Platinum:
                str = "999";
                break;
            case TextReplaceType.Progress_TotalBattles:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.battles);
                break;
            case TextReplaceType.Progress_ShotAccuracy:
                // With zero shots the ratio would divide by zero, so this case shows 0% instead.
                if (MyProfile.Instance.profile.shots != 0) {
                    // The percentage is truncated, not rounded: 37 hits from 120 shots gives
                    // 30.83, shown as 30%.
                    str = ((int)(100f * ((float)MyProfile.Instance.profile.hits / (float)MyProfile.Instance.profile.shots))).ToString() + "%";
                } else {
                    str = "0%";
                }
                break;
            case TextReplaceType.Progress_Deaths:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.deaths);
                break;
            case TextReplaceType.Progress_AssistedKills:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.assistedKills);
                break;
            case TextReplaceType.Progress_Kills:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.kills);
                break;
            case TextReplaceType.Progress_DrivenDistance:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.drivenDistance);
                break;
            case TextReplaceType.Progress_CriticalHit:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.hits);
                break;
            case TextReplaceType.Progress_ShotsFired:
                str = Utils.GetFormattedNumber(MyProfile.Instance.profile.shots);
                break;
            default:
                str = "undefined";
                break;
        }

        // The Text changes only here, so it shows the profile as it was at the last enable.
        text.text = str;
    }
}
