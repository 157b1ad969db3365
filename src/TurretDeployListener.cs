/*
 * Keeps a deployed flag that callers set and clear; on deployment it can turn off the object's
 * Animator so the Animator no longer drives the object.
 */
using UnityEngine;

public class TurretDeployListener : MonoBehaviour
{
    [HideInInspector]
    public bool deployed = false;

    [HeaderAttribute("Turret Deploy Listener")]
    [SerializeField]
    private bool disableAnimator = true;

    public void Deployed()
    {
        deployed = true;
        if(disableAnimator && GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().enabled = false;
        }
    }

    public void NotDeployed()
    {
        deployed = false;
    }
}
