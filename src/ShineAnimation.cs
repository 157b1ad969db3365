/*
 * Plays the sprite frames on the Image in a loop at speed frames per second. At the last frame it
 * hides the image and waits until one second has passed, then wraps back to the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ShineAnimation : MonoBehaviour
{
	[Header("Shine Animation")]
    [SerializeField]
    private Sprite[] frames;
    [SerializeField]
    private float speed = 24f;
    private Image ani;
    private float time;
    private int currentFrame;

    void Awake()
    {
        ani = GetComponent<Image>();
    }

    void Update()
    {
        time += Time.deltaTime;
        if (currentFrame == frames.Length - 1)
        {
            ani.enabled = false;
            if (time < 1) return;

            ani.enabled = true;
        }

        if (time > 1f / speed)
        {
            currentFrame++;
            currentFrame = currentFrame % frames.Length;

            ani.sprite = frames[currentFrame];
            time = 0;
        }
    }
}
