/*
 * When a collider tagged tank enters, sets the tutorial canvas state and deactivates itself, so it
 * fires only once.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    [Header("Tutorial Trigger")]
    public TutorialState state;
    void OnTriggerEnter(Collider coll)
    {
        if (coll.CompareTag("tank"))
        {
            TutorialCanvas.Instance.SetState(state);
            gameObject.SetActive (false);
        }
    }
}
