/*
 * Shows a weapon's recharge as an image fill. StartCoolDown greys the image and starts timing, and
 * Update grows the fill until the duration passes, then whitens the image and plays the
 * full-recharge sound. StopCoolDown and SetFill end the timer at once, StopCoolDown at a full fill
 * and SetFill at a chosen one.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CoolDownBar : MonoBehaviour {

    [HideInInspector]
    public bool coolingDown;
    private float startTime;
    private float delta;
    private float time;

    private Image img;

    void Awake()
    {
        img = GetComponent<Image>();
    }

    void Update()
    {
        if (coolingDown)
        {
            delta = Time.time - startTime;
            // With ti of 4 seconds, one second in gives a fill of 0.25.
            img.fillAmount = delta / time;
            if (delta >= time)
            {
                img.color = Color.white;
                SoundManager.Instance.Play(SoundName.weaponFullRecharge, 0ul);
                img.fillAmount = 1f;
                coolingDown = false;
            }
        }
    }
    public void StartCoolDown(float ti)
    {
        // Calls on a bar that is inactive in the hierarchy are ignored, and it keeps its previous
        // state.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        img.color = ColorManager.Instance.indicatorDisabled;
        startTime = Time.time;
        delta = 0f;
        coolingDown = true;
        time = ti;
    }
    public void StopCoolDown()
    {
        img.color = Color.white;
        img.fillAmount = 1f;
        coolingDown = false;
    }
    public void SetFill(float fill)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        coolingDown = false;
        img.color = ColorManager.Instance.indicatorDisabled;
        img.fillAmount = fill;
    }
}
