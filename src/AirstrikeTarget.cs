/*
 * Plays the airstrike crosshair intro. On enable the target image turns transparent and every line
 * is pushed 600 units out along its own side. The image then fades in, each line slides back, and
 * ready turns true once all lines report they are in place. Awake has to store the lines' layout
 * positions before any offset is applied.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AirstrikeTarget : MonoBehaviour {

    [Header("Airstrike - Target")]
    [SerializeField]
    private AirstrikeLine[] lines;
    [SerializeField]
    private Image target;
    [HideInInspector]
    public bool ready;

    private Color c;

	void Awake()
	{
		for (int i = 0; i < lines.Length; i++)
		{
			lines[i].onPosition = false;
			lines[i].originPos = lines[i].transform.localPosition;
		}
	}
    void OnEnable()
    {
        c = target.color;
        c.a = 0f;
        target.color = c;
		for (int i = 0; i < lines.Length; i++)
		{
			lines[i].onPosition = false;
			switch (lines[i].pos)
			{
			case Pos.top:lines[i].transform.localPosition += Vector3.up * 600f;break;
			case Pos.bottom:lines[i].transform.localPosition += Vector3.down * 600f;break;
			case Pos.right:lines[i].transform.localPosition += Vector3.right * 600f;break;
			case Pos.letf:lines[i].transform.localPosition += Vector3.left * 600f;break;
			}
		}
        StartCoroutine(StartCo());
    }
    IEnumerator StartCo()
    {
        ready = false;
        float ti = Time.time;
        c.a = 0f;
        while (true)
        {
            // Elapsed time is scaled by 5, so alpha reaches 1 after 0.2 seconds; only then do the
            // line coroutines start.
            c.a = Mathf.Lerp(0f, 1f, (Time.time - ti) * 5f);
            target.color = c;
            if (c.a >= 1f)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    StartCoroutine(LineSnap(i));
                }
                StartCoroutine(Checker());
                break;
            }
            yield return null;
        }
    }
	IEnumerator LineSnap(int i)
	{
		// A random start delay of up to 0.2 seconds staggers the lines, and each slide back to the
		// stored position also lasts 0.2 seconds.
		yield return new WaitForSeconds (UnityEngine.Random.Range (0f, .2f));
		float ti = Time.time;
		Vector3 originPos = lines[i].transform.localPosition;
		while (true)
		{
			lines[i].transform.localPosition = Vector3.Lerp (originPos, lines[i].originPos, (Time.time - ti) * 5f);
			if ((Time.time - ti) * 5f >= 1f)
			{
				lines[i].onPosition = true;
				break;
			}
			yield return null;
		}
	}
    IEnumerator Checker()
    {
        // Polls every frame, and ready stays false until every line's onPosition is set, so other
        // code can wait on it.
        while (true)
        {
            bool stop = true;
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].onPosition)
                {
                    stop = false;
                }
            }
            if (stop)
            {
                ready = true;
                break;
            }
            yield return null;
        }
    }
}
