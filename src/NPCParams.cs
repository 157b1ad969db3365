/*
 * Stores tuning ranges for bot behaviour, each as a Vector2 pair of low and high values, plus a
 * skill curve. The component publishes itself through the static Instance so other code can read
 * it without a scene lookup.
 */
using UnityEngine;

public class NPCParams : MonoBehaviour {

    [Header("Global Controller")]
    public AnimationCurve npcSkill;

    public static NPCParams Instance;

    [Header("NPC Params")]
    public Vector2 visionRange = new Vector2(5, 8);

    [Header("Attack - Delays")]
    public Vector2 attackLoopDelay = new Vector2(0.2f, 1f);
    public Vector2 startAttackDelay = new Vector2(0.2f, 1f);
    public Vector2 secondaryWeaponToPrimaryDelay = new Vector2(0.5f, 1.5f);

    [Header("Attack - percentual chances")]
    public Vector2 randomStopShot = new Vector2(0.1f, 0.5f);
    public Vector2 randomMovement = new Vector2(0.8f, 0.9f);
    public Vector2 chanceToChangeWeaponOnStart = new Vector2(0.0f, 1f);

    [Header("Attack - turret")]
    public Vector2 turretRotationSpeed = new Vector2(2, 4);

    [Header("Movement")]
    public Vector2 movementLoopDelay = new Vector2(1, 3);
    public Vector2 chanceToPickup = new Vector2(0.5f, 0.8f);
    public Vector2 chanceToRun = new Vector2(0.2f, 0.6f);


    void Awake()
    {
        // Each Awake overwrites Instance, so with several of these components the one that woke
        // last is the one shared.
        Instance = this;
    }
}
