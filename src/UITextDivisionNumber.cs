/*
 * Shows the profile's division as text, re-read from MyProfile each time the object is enabled,
 * formatted by Utils.GetDivisionNumberText.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UITextDivisionNumber : MonoBehaviour {

    Text text;

    void Awake () {
        text = GetComponent<Text>();
    }

    void OnEnable () {
        UpdateText();
    }

    void UpdateText () {
        int division = (int)MyProfile.Instance.profile.division;
        text.text = Utils.GetDivisionNumberText(division);
    }
}
