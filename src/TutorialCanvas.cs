/*
 * Drives the in-match tutorial through two state machines. SetState switches the stage
 * (TutorialState), and SetStateHud and StopStateHud step through HUD sub-stages
 * (TutorialHudState); each one toggles object groups taken from arrays indexed by the enum value.
 * For the primary and secondary stages, AnimateThis pulls HUD elements onto a central anchor, and
 * Update later slides them back and advances the text and HUD stage. The objective banner is
 * driven by SetText, NextText and TextDone, and Update hides it after a done message. Outside
 * tutorial mode the component disables itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using I2.Loc;
using System;

public class TutorialCanvas : MonoBehaviour
{
    [Header("Tutorial Canvas")]
    [SerializeField]
    private TutorialCanvasStates[] states;
    [SerializeField]
    private TutorialCanvasStates[] tutorialHudStates;
    [SerializeField]
    private TutorialText currentText;
    [SerializeField]
    private Transform aniCenter;
    [HideInInspector]
    public bool animating;
    [SerializeField]
    private TutorialMsg objectiveCont;

    public static TutorialCanvas Instance;
    public GameObject eventSystem;
    public Animator buttonBg;
    public bool secondaryFinish;
    [SerializeField]
    private Image[] toFade;
    [SerializeField]
    private FadeScript npcAnimator;
    [SerializeField]
    private Text npcText;
    [Header("Tutorial Speed")]
    [SerializeField]
    private float tutShowTime = 1f;
    [SerializeField]
    private float tutWaitTime = 2.2f;
    [SerializeField]
    private float tutSlideOutSpeed = 6f;

    /// <summary>
    /// Set by TextDone. While it is true, Update hides the banner once textMoveTimer passes
    /// tutShowTime, and NextText postpones itself.
    /// </summary>
    private bool objectiveFadeOut;
    private float textMoveTimer;
    /// <summary>
    /// Non-null while an AnimateThis sequence is running; Update clears it once the elements are
    /// back in place.
    /// </summary>
    private GameObject[] animatedObject;
    private Vector3[] animatedObjectPosition;
    private float animatedTimer;
    private bool buttonBgOut;
    /// <summary>
    /// Parent the animated elements return to. AnimateThis overwrites it for each element, so all
    /// of them end up under the last element's parent.
    /// </summary>
    private Transform animParent;
    private TutorialHudState currentHud;
    [HideInInspector]
    public TutorialState current;
    /// <summary>
    /// Set by the first StopStateHud call that gets past the current-state check. After that, stops
    /// for state 0 are ignored.
    /// </summary>
    private bool movementFinished;

    public Action HideCallback;

    private void Awake()
    {
        Instance = this;
        if (NetworkManager.tutorial)
        {
            // In tutorial mode the movement stage starts at once; otherwise disabling the
            // component keeps Update from running.
            MyAnalytics.TrackFtueInGame((int)TutorialState.movement, "movement");
            SetState(TutorialState.movement);
        }
        else
        {
            enabled = false;
        }
    }

    private void Start()
    {
        // Hides the first HUD group, the first stage's animated objects and the whole canvas until
        // ShowFirstHud and WaitForAnimation bring them back.
        for (int i = 0; i < tutorialHudStates[0].turnOn.Length; i++)
        {
            tutorialHudStates[0].turnOn[i].SetActive(false);
        }

        for (int i = 0; i < states[0].animatedOn.Length; i++)
        {
            states[0].animatedOn[i].SetActive(false);
        }

        GetComponent<Canvas>().enabled = false;
    }

    private void Update()
    {
        // SetText resets textMoveTimer, so the done text stays up for at least tutShowTime seconds
        // before its out animation; TextOff then deactivates the banner 0.5 s later.
        if (objectiveFadeOut && textMoveTimer > tutShowTime)
        {
            objectiveCont.HideText();
            objectiveFadeOut = false;
            Invoke("TextOff", 0.5f);
        }
        textMoveTimer += Time.deltaTime;


        if (animatedObject != null)
        {
            animatedTimer += Time.deltaTime;   //this just to trigger at the end of animation
            // Elements rest at the center for tutWaitTime seconds before sliding back. The button
            // background's out animation starts only once per sequence.
            if (animatedTimer < tutWaitTime)
            {
                return;
            }   

            if (!buttonBgOut)
            {
                buttonBg.Play("new_input_bg_out");
                buttonBgOut = true;
            }
           

            bool arrived = false;
            for (int i = 0; i < animatedObject.Length; i++)
            {
                // sqrMagnitude > 1 means the element is more than one unit away. Each frame closes
                // the fraction Time.deltaTime * tutSlideOutSpeed of the gap, about 0.1 at 60 fps
                // with speed 6. arrived becomes true as soon as any one element is within one
                // unit.
                if ((animatedObject[i].transform.position - animatedObjectPosition[i]).sqrMagnitude > 1)
                {
                    animatedObject[i].transform.position = Vector3.Lerp(animatedObject[i].transform.position, animatedObjectPosition[i], Time.deltaTime * tutSlideOutSpeed);
                }
                else
                {
                    arrived = true;
                }
            }

            if (arrived)
            {
                for (int i = 0; i < animatedObject.Length; i++)
                {
                    // Snaps every element to its stored position and restores its parent, which
                    // ends the sequence.
                    animatedObject[i].transform.position = animatedObjectPosition[i];
                    animatedObject[i].transform.SetParent(animParent);
                }

                // After the slide, primary moves to the shoot HUD; secondary freezes the tank and
                // moves to weapon selection; superweapon freezes the tank and waits one second in
                // ShowSuperWeapon. Input is turned back on here in every case except superweapon,
                // where ShowSuperWeapon does it.
                switch (current)
                {
                    case TutorialState.primary:
                        NextText();
                        SetStateHud(TutorialHudState.primaryShoot);
                        eventSystem.SetActive(true);
                        break;
                    case TutorialState.secondary:
                        CameraSmoothFollow.Instance.tankController.freezed = true;
                        NextText();
                        SetStateHud(TutorialHudState.secondarySelect);
                        eventSystem.SetActive(true);
                        break;
                    case TutorialState.superweapon:
                        CameraSmoothFollow.Instance.tankController.freezed = true;
                        Invoke("ShowSuperWeapon", 1f);
                        break;
                    default:
                        eventSystem.SetActive(true);
                        break;
                }

                animating = false;
                animatedObject = null;
            }
        }
    }

    public void ShowFirstHud()
    {
        // Shows the collect objective and reveals the groups that Start hid.
        SetText(LocalizationManager.GetTermTranslation("Tutorial/" + TutorialText.Collect.ToString()));

        //set visible the hud container
        for (int i = 0; i < tutorialHudStates[0].turnOn.Length; i++)
        {
            tutorialHudStates[0].turnOn[i].SetActive(true);
        }

        for (int i = 0; i < states[0].animatedOn.Length; i++)
        {
            states[0].animatedOn[i].SetActive(true);
        }
    }

    public void SetState(TutorialState state)
    {
        current = state;

        // Primary waits for the helicopter camera before animating: its Animator is enabled here,
        // and the canvas stays hidden until WaitForAnimation shows it. Secondary animates at once
        // and stops the active weapon from firing.
        if (current == TutorialState.primary || current == TutorialState.secondary)
        {
            AnimateThis(states[(int)state].animatedOn, current == TutorialState.primary);
            if (current == TutorialState.secondary)
            {
                CameraSmoothFollow.Instance.tankController.weaponsController.activeWeapon.StopShooting();
            }
            else
            {
                GetComponent<Canvas>().enabled = false;
                TutorialManager.Instance.heliCrashCamera.GetComponent<Animator>().enabled = true;
            }
        }

        if(state == TutorialState.superweapon)
        {
            CameraSmoothFollow.Instance.tankController.freezed = true;
            WeaponButtons.Instance.RefreshSuperWeaponBtn(true);
            TutorialManager.Instance.ShowTarget();
        }

        // Turning off runs before turning on, so an object listed in both ends up active.
        for (int i = 0; i < states[(int)state].turnOff.Length; i++)
        {
            states[(int)state].turnOff[i].SetActive(false);
        }

        for (int i = 0; i < states[(int)state].turnOn.Length; i++)
        {
            states[(int)state].turnOn[i].SetActive(true);
        }
    }

    /// <summary>
    /// Move a hud element to the tutorial center, when animation completed, go back to the position it was in.
    /// </summary>
    public void AnimateThis(GameObject[] go, bool wait = false)
    {
        // The tank is frozen even when the call returns early. Among these methods, only TextDone
        // sets freezed back to false.
        CameraSmoothFollow.Instance.tankController.freezed = true;

        if (wait)
        {
            // With wait set, the coroutine repeats this call without wait once the helicopter
            // camera is deployed.
            StartCoroutine(WaitForAnimation(go));
            return;
        }
        if (go == null || go.Length == 0)
        {
            return;
        }        
        buttonBgOut = false;
        buttonBg.gameObject.SetActive(true);
        buttonBg.Play("new_input_bg");
        // The label uses the key "Tutorial/" plus the current stage name.
        buttonBg.GetComponentInChildren<Text>(true).text = LocalizationManager.GetTermTranslation("Tutorial/" + current.ToString());

        animatedObject = go;
        animatedObjectPosition = new Vector3[animatedObject.Length];

        animatedTimer = 0;
        animating = true;
        // Input stays off until Update finishes the slide back.
        eventSystem.SetActive(false);

        // currentHud + 1 is the HUD sub-stage this animation leads into. It selects equal and
        // opposite vertical offsets for the anchor's parent and the anchor (100, 66 or 48 units);
        // other sub-stages keep the current offsets.
        switch (currentHud + 1)
        {
                //This is to make the point of tutorial center fit the button center, yep inexact solution ftl
            case TutorialHudState.primaryShoot:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 100;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * (-100);
                break;
            case TutorialHudState.secondarySelect:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 66;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * (-66);
                break;
            case TutorialHudState.superWeaponSelect:
                aniCenter.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.up * 48;
                aniCenter.GetComponent<RectTransform>().anchoredPosition = Vector2.up * (-48);
                break;
        }

        for (int i = 0; i < go.Length; i++)
        {
            // Saves each element's world position for the return slide, then moves the element
            // onto the anchor and parents it there.
            animParent = go[i].transform.parent;
            animatedObjectPosition[i] = go[i].transform.position;
            go[i].transform.position = aniCenter.position;
            go[i].transform.parent = aniCenter;
            go[i].SetActive(true);
        }

        // Dims the HUD images that are not part of the next sub-stage's animated set.
        FadeThis(currentHud + 1);
    }

    public void SetStateHud(TutorialHudState state)
    {
        // The analytics index shifts states 4 and above by two, so state 3 is sent as 3 and state
        // 4 as 6.
        MyAnalytics.TrackFtueInGame((int)state >= 4 ? (int)state + 2 : (int)state, state.ToString());

        currentHud = state;
        
        if (state == TutorialHudState.superWeaponSelect)
        {
            eventSystem.SetActive(true);
        }

        //Hide/Show hud container
        for (int i = 0; i < tutorialHudStates[(int)state].turnOff.Length; i++)
        {
            tutorialHudStates[(int)state].turnOff[i].SetActive(false);
        }

        for (int i = 0; i < tutorialHudStates[(int)state].turnOn.Length; i++)
        {
            tutorialHudStates[(int)state].turnOn[i].SetActive(true);
        }

        // superweaponShoot skips the dimming; FadeThis makes the same check.
        if (currentHud == TutorialHudState.superweaponShoot)
        {
            return;
        }

        FadeThis(state);
    }

    public void StopStateHud(TutorialHudState state)
    {
        // Stopping applies only to the sub-stage that is currently active.
        if (currentHud != state)
        {
            return;
        }

        // Once movementFinished is set, stops for state 0 are ignored. The first stop that reaches
        // this point sets it, whatever its state.
        if ((int)state == 0 && movementFinished)
        {
            return;
        }
        else if(!movementFinished)
        {
            movementFinished = true;
        }

        if (state == TutorialHudState.secondaryShoot)
        {
            secondaryFinish = true;
        }

        for (int i = 0; i < tutorialHudStates[(int)state].turnOn.Length; i++)
        {
            tutorialHudStates[(int)state].turnOn[i].SetActive(false);
        }

        // Restores full opacity to the active images that FadeThis dimmed.
        if (toFade != null)
        {
            for (int i = 0; i < toFade.Length; i++)
            {
                if(toFade[i].gameObject.activeInHierarchy)
                {
                    Color c = toFade[i].color;
                    c.a = 1;
                    toFade[i].color = c;
                }
            }
        }

        // Selecting a secondary weapon locks the weapon buttons and moves on to firing it, and
        // finishing that shot unlocks them. Superweapon selection leads to the superweapon shoot
        // stage.
        switch (state)
        {
            case TutorialHudState.secondarySelect:
                WeaponButtons.Instance.InteractabledSwitch(false);
                SetStateHud(TutorialHudState.secondaryShoot);
                break;
            case TutorialHudState.secondaryShoot:
                WeaponButtons.Instance.InteractabledSwitch(true);
                break;
            case TutorialHudState.superWeaponSelect:
                SetStateHud(TutorialHudState.superweaponShoot);
                break;
            default:
                break;
        }
    }

    public void NextText()
    {
        // While the done message is fading out, the next objective is retried every 1.5 s.
        if (objectiveFadeOut)
        {
            Invoke("NextText", 1.5f);
            return;
        }

        int i = (int)currentText;
        i++;

        // Past the last TutorialText value the banner is hidden and currentText is left unchanged.
        if (i >= Enum.GetNames(typeof(TutorialText)).Length)
        {           
            i = Enum.GetNames(typeof(TutorialText)).Length-1;
            objectiveCont.gameObject.SetActive(false);
            return;
        }

        objectiveFadeOut = false;
        currentText = (TutorialText)i;
        switch (currentText)
        {
            case TutorialText.killNpc_1:
                // Both NPC-kill objectives share one format string and insert GamePool.NpcName of
                // 1 or of 5.
                SetText(string.Format(LocalizationManager.GetTermTranslation("Tutorial/killNpc"), GamePool.NpcName(1)));
                break;
            case TutorialText.killNpc_5:
                SetText(string.Format(LocalizationManager.GetTermTranslation("Tutorial/killNpc"), GamePool.NpcName(5)));
                break;
            case TutorialText.nuke:
                // The nuke objective is shown left-aligned with the nuke image.
                SetText(LocalizationManager.GetTermTranslation("Tutorial/" + currentText.ToString()), false, true);
                break;
            default:
                SetText(LocalizationManager.GetTermTranslation("Tutorial/" + currentText.ToString()));
                break;
        }
    }

    public void TextDone()
    {
        // Ignored if the banner is hidden or a done message is already pending.
        if (!objectiveCont.gameObject.activeSelf || objectiveFadeOut)
        {
            return;
        }
        CameraSmoothFollow.Instance.tankController.freezed = false;
        // The done message uses the ticket layout.
        SetText(LocalizationManager.GetTermTranslation("Tutorial/done"), true);
        objectiveFadeOut = true;
    }

    public void ShowNpcText(NpcText tx)
    {
        npcAnimator.gameObject.SetActive(true);
        // The key is "Tutorial/npc" followed by the NpcText name.
        npcText.text = LocalizationManager.GetTermTranslation("Tutorial/npc" + tx.ToString());
        npcAnimator.Fade(true, 4);
    }

    public void HideNpc()
    {
        npcAnimator.Fade(false, 4);

        // The callback runs at most once per assignment, because it is cleared right after the
        // call.
        if (HideCallback != null)
        {
            HideCallback();
        }
        HideCallback = null;
    }

    public void OnClickGoIt()
    {
        HideNpc();
    }

    private IEnumerator WaitForAnimation(GameObject[] go)
    {
        // Polls every frame until the helicopter camera reports deployed, then waits half a
        // second. deployed is reset so that a later wait blocks again.
        while(!TutorialManager.Instance.heliCrashCamera.deployed)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        GetComponent<Canvas>().enabled = true;
        TutorialManager.Instance.heliCrashCamera.deployed = false;
        AnimateThis(go);
    }

    /// <summary>
    /// Dims to 0.2 alpha each active image in toFade that is neither one of the given sub-stage's
    /// animatedOn objects nor inside one; inactive images are left unchanged.
    /// </summary>
    private void FadeThis(TutorialHudState state)
    {
        if (state == TutorialHudState.superweaponShoot)
        {
            return;
        }

        bool fade = true;
        for (int i = 0; i < toFade.Length; i++)
        {
            fade = true;
            if (!toFade[i].gameObject.activeInHierarchy)
            {
                fade = false;
            }
            else
            {
                for (int j = 0; j < tutorialHudStates[(int)state].animatedOn.Length; j++)
                {
                    Transform parent = toFade[i].transform;
                    // Walks up from the image through its ancestors to test whether it sits inside
                    // an animated object.
                    while (parent != null)
                    {
                        if (parent == tutorialHudStates[(int)state].animatedOn[j].transform)
                        {
                            fade = false;
                            break;
                        }
                        parent = parent.parent;
                    }

                    if (!fade)
                    {
                        break;
                    }
                }
            }

            if (fade)
            {
                Color c = toFade[i].color;
                c.a = 0.2f;
                toFade[i].color = c;
            }

        }
    }   
    
    private void SetText(string s, bool ticket = false, bool nuke = false)
    {
        // Cancelling a pending TextOff keeps a new message from being hidden by an earlier
        // fade-out.
        if (!objectiveCont.gameObject.activeSelf)
        {
            objectiveCont.gameObject.SetActive(true);
        }
        textMoveTimer = 0;
        CancelInvoke("TextOff");
        objectiveCont.ShowText(s, ticket, nuke);
    }

    private void TextOff()
    {
        objectiveCont.gameObject.SetActive(false);
    }

    private void ShowSuperWeapon()
    {
        // Runs one second after the superweapon slide: it shows the next objective, the
        // superweapon selection HUD, and turns input back on.
        NextText();
        SetStateHud(TutorialHudState.superWeaponSelect);
        eventSystem.SetActive(true);
    }
}
