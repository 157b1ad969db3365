/*
 * Shows one objective message at a time. Awake resets to centered text with both icons hidden and
 * deactivates the object. ShowText replays the in animation and uses the left-aligned text with
 * the nuke or ticket image when either flag is set, otherwise the centered text. showing records
 * whether a message is already up and is cleared on disable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class TutorialMsg : MonoBehaviour
{
    [Header("Tutorial Msg")]
    [SerializeField]
    private FadeScript toFade;    
    [SerializeField]
    private GameObject nukeImage;
    [SerializeField]
    private GameObject ticketImage;
    [SerializeField]
    private Text centered;
    [SerializeField]
    private Text left;

    private Animator anim;
    private bool showing = true;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        centered.gameObject.SetActive(true);
        nukeImage.SetActive(false);
        ticketImage.SetActive(false);
        left.gameObject.SetActive(false);

        gameObject.SetActive(false);
        showing = false;
    }

    private void OnDisable()
    {
        showing = false;
    }

    public void ShowText(string s, bool ticket = false, bool nuke = false)
    {
        toFade.StopAllCoroutines();
        // Passes whether a message was already visible, before marking it as shown.
        toFade.ShowForce(showing);
        showing = true;
        anim.Play("tutorial_text");
        nukeImage.SetActive(nuke);
        ticketImage.SetActive(ticket);

        if (nuke || ticket)
        {
            left.text = s;
            left.gameObject.SetActive(true);
            centered.gameObject.SetActive(false);
        }
        else
        {
            centered.text = s;
            centered.gameObject.SetActive(true);
            left.gameObject.SetActive(false);
        }        
    }

    public void HideText()
    {
        anim.Play("tutorial_text_out");
    }

    public void FadeIn()
    {
        toFade.Fade(true, 8);
    }

    public void FadeOut()
    {
        toFade.Fade(false, 8);
    }
}
