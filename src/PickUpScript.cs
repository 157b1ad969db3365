using UnityEngine;

/// <summary>
/// A collectable in the world, pooled by PickupsManager. It becomes collectable at its enable time
/// (room time); the owner of the vehicle that touches it reports the pickup to every client.
/// </summary>
public class PickUpScript : MonoBehaviour
{
    [Header("Pick Up")]
    [SerializeField] private GameObject[] models = new GameObject[0];
    [SerializeField] private float spinSpeed = 90f;

    [HideInInspector] public short id;
    [HideInInspector] public PickUpList type;
    [HideInInspector] public float enableTime;
    [HideInInspector] public bool onWater;

    private bool ready;
    private bool reported;
    private PickupSpawnPoint spawnPoint;

    static float RoomTime
    {
        get { return NetworkManager.Instance && NetworkManager.Instance.roomTime ? NetworkManager.Instance.roomTime.RoomTime : 0f; }
    }

    public void StartPickup(Vector3 pos, PickUpList type, float enableTime)
    {
        transform.position = pos;
        this.type = type;
        this.enableTime = enableTime;
        onWater = Utils.OnWater(pos, 1f);
        reported = false;
        gameObject.SetActive(true);
        // The spawn point under a timed pickup shows its countdown ring until the pickup appears;
        // one under a pickup already there (a late joiner's) is held at once.
        spawnPoint = PickupsManager.Instance.GetClosestSpawnPoint(pos);
        if (spawnPoint && enableTime > RoomTime) spawnPoint.SetNewTime(enableTime);
        else if (spawnPoint) spawnPoint.Ready();
        SetReady(RoomTime >= enableTime);
    }

    void SetReady(bool on)
    {
        ready = on;
        for (int i = 0; i < models.Length; i++)
        {
            if (models[i]) models[i].SetActive(on && i == (int)type);
        }
    }

    void Update()
    {
        if (!ready)
        {
            if (RoomTime >= enableTime) SetReady(true);
            return;
        }
        transform.Rotate(0f, spinSpeed * Time.deltaTime, 0f);
    }

    void OnTriggerEnter(Collider other)
    {
        Touch(other);
    }

    void OnTriggerStay(Collider other)
    {
        Touch(other);
    }

    void Touch(Collider other)
    {
        if (!ready || reported) return;
        TankController tank = other.GetComponent<TankController>();
        if (tank && tank.photonView.isMine)
        {
            reported = tank.TouchPickup(this);
        }
    }

    public void Disable()
    {
        if (spawnPoint) spawnPoint.SetAvailable();
        spawnPoint = null;
        ready = false;
        gameObject.SetActive(false);
    }
}
