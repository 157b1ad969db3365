/*
 * Checks three HUD widgets on their own. Each is built alone in a fresh scene with only the
 * children and references it needs, driven through simulated time with Engine.Run, and its
 * on-screen state read back. CashCounter raises its static total at once but shows the new figure
 * only after its +amount popup. CoolDownBar fills over the given time. FadeScript fades a child
 * Image out and back in to its saved alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
    public HudTests() { Scene.Fresh(); }

    [Fact]
    public void CashCounterShowsThePopupThenCountsUpToTheNewTotal()
    {
        CashCounter counter = null;
        Text total = null, added = null;
        Engine.BuildScene(() =>
        {
            counter = Scene.Add<CashCounter>("Cash");
            total = Scene.Add<Text>("Total", counter.transform);
            added = Scene.Add<Text>("Added", counter.transform);
            // Set wires the counter's text and center fields by name and returns the counter, so
            // the calls chain.
            counter.Set("totalTxt", total).Set("addedTxt", added).Set("center", counter.transform);
        });
        Engine.Step();
        Assert.Equal("0", total.text);

        // The static cash total is 250 right away. The Total text still reads 0 a second later
        // while the +250 popup shows; by 4 s the popup is gone and the text has reached 250.
        counter.Add(250);
        Assert.Equal("+250", added.text);
        Assert.Equal(250, (int)CashCounter.cash);
        Engine.Run(1f);
        Assert.True(added.gameObject.activeSelf);
        Assert.Equal("0", total.text);

        Engine.Run(3f);
        Assert.False(added.gameObject.activeSelf);
        Assert.Equal("250", total.text);
        Scene.NoExceptions();
    }

    [Fact]
    public void CoolDownBarFillsOverItsTimeThenTurnsWhite()
    {
        CoolDownBar bar = null;
        Engine.BuildScene(() =>
        {
            Scene.Add<SoundManager>("Sound");
            bar = Scene.Add<CoolDownBar>("Bar");
        });
        Engine.Step();
        Image img = bar.GetComponent<Image>();

        // A 2 s cooldown: the bar takes the disabled indicator color and is about half full at 1
        // s. At 2.1 s it is full, white and no longer cooling down.
        bar.StartCoolDown(2f);
        Assert.Equal(ColorManager.Instance.indicatorDisabled, img.color);
        Engine.Run(1f);
        Assert.InRange(img.fillAmount, 0.45f, 0.55f);
        Engine.Run(1.1f);
        Assert.Equal(1f, img.fillAmount);
        Assert.Equal(Color.white, img.color);
        Assert.False(bar.coolingDown);
        Scene.NoExceptions();
    }

    [Fact]
    public void FadeOutReachesZeroAlphaAndHidesThenFadeInRestoresTheSavedAlpha()
    {
        FadeScript fade = null;
        Image img = null;
        Engine.BuildScene(() =>
        {
            fade = Scene.Add<FadeScript>("Panel");
            img = Scene.Add<Image>("Img", fade.transform);
            img.color = new Color(1f, 1f, 1f, 0.8f);
        });
        Engine.Step();

        // Fading out from alpha 0.8 reaches 0 within 0.5 s and deactivates the panel, which must
        // be reactivated before fading in.
        fade.Fade(false);
        Engine.Run(0.5f);
        Assert.Equal(0f, img.color.a);
        Assert.False(fade.gameObject.activeSelf);

        fade.gameObject.SetActive(true);
        // Fading in with 2 as the second argument, the alpha is between 0.3 and 0.5 after 0.25 s
        // and back at the saved 0.8 by 0.75 s.
        fade.Fade(true, 2f);
        Engine.Run(0.25f);
        Assert.InRange(img.color.a, 0.3f, 0.5f);
        Engine.Run(0.5f);
        Assert.Equal(0.8f, img.color.a, 3);
        Scene.NoExceptions();
    }
}
