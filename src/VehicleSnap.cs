/*
 * Tilts and offsets a vehicle's visual body using the first three snap points, which define the
 * ground plane used by GetNormal. On a ramp, detected by a periodic downward linecast for
 * amphibians, each point is projected onto the floor. The points are then clamped, and the body
 * height follows their average. Off a ramp, the points jitter by vehicle type: Perlin noise for
 * ground, a sine sway otherwise, or a decaying dent after AddImpactNoise. The body is then aligned
 * to the plane's normal and combined with the vehicle's rotation.
 */
using Photon;
using UnityEngine;

public class VehicleSnap : MonoBehaviour {

	[Header("Vehicle Snap")]
	[SerializeField]
	private Transform[] snapPoint;

	[SerializeField]
	private float maxYDifference = 0.2f;

	[SerializeField]
	private float noise = 0.05f;
	[SerializeField]
	private float rotationAmount = 0.06f;

	private int arrayLength = 0;
	RaycastHit hit;
	InGameVehicleData ig;
	private Vector3[] originPosition;
	private TankController tankController;
	private NetworkTank networkTank;
	private VehicleType lastType;
	Transform sp;
	private Vector3 start;
	private Vector3 end;
	Vector3 pointPos;
	Vector3 bodyPos;
	float noiseImpact;
	private float noiseImpactTimer = 0f;
	private float noiseImpactDuration = 0.4f;
	private float noiseImpactMax = 0.15f;
	[HideInInspector]
	public float targetNoise;
	bool changinNoise;
	private float rayCastTimer = 0f;
	private bool onRamp;
	/// <summary>
	/// Fixed at three entries, one per snap point used by the plane.
	/// </summary>
	private float[] impactPerPoint = new float[3];

	Transform _transform;

	private void Awake(){
		_transform = transform;
		arrayLength = snapPoint.Length;
		ig = GetComponentInChildren<InGameVehicleData>();
		tankController = GetComponent<TankController>();
		networkTank = GetComponent<NetworkTank>();

		originPosition = new Vector3[arrayLength];
		for(int i = 0; i < arrayLength; i++)
			originPosition[i] = snapPoint[i].localPosition;

		lastType = tankController.vehicleType;

		onRamp = false;
	}

	void Update(){

		if(networkTank.dead)
			return;

		if(!ig)
		{
			ig = GetComponentInChildren<InGameVehicleData>();
		}
		// Skips all work while the body renderer is off screen.
		if(!ig.vehicleDetail.renderer.isVisible)
			return;
		
		float d = Time.deltaTime;

		//NOISE INTERPOLATION
		if(changinNoise){
			noise = Mathf.Lerp(noise, targetNoise, d*5f);
			float m = noise - targetNoise;

			// Snaps to the target once within 0.01, since the lerp alone would only approach it.
			if(m < 0.01f && m > -0.01f)
			{
				changinNoise = false;
				noise = targetNoise;
			}
		}

		if(tankController.amphibian)
		{
			if(rayCastTimer > 0.3f)
			{
				rayCastTimer = 0f;
				start = _transform.position;
				start.y = 0.2f;
				end = start;
				end.y = -0.7f;
				// Checked about every 0.3 s, not each frame, from y 0.2 down to −0.7 against layer
				// 25 only.
				onRamp = Physics.Linecast(start, end, out hit, 1 << 25);
			}
			rayCastTimer+=d;
		}

		if(onRamp)
		{
			float maxY = -10f;
			//propagate
			for(int i = 0; i < arrayLength; i++)
			{
				sp = snapPoint[i];
				if(sp.gameObject.activeSelf)
				{
					start = sp.position;
					start.y = 0.2f;
					end = start;
					end.y = -0.7f;
					
					if(Physics.Linecast(start, end, out hit, GameParams.Instance.floor.value))
					{
						sp.position = hit.point;
					}

					if(sp.position.y > maxY)
						maxY = sp.position.y;
					
					snapPoint[i] = sp;
				}
				else
				{
					// An inactive snap point ends this Update early, skipping the tilt and the
					// impact timer.
					return;
				}
			}

			for(int i = 0; i < arrayLength; i++)
			{
				pointPos = snapPoint[i].position;

				//clamp points
				if(pointPos.y < -0.6f || pointPos.y > 0f)
				{
					pointPos.y = Mathf.Clamp(pointPos.y, -0.6f, 0f);
					snapPoint[i].position = pointPos;
				}

				// Keeps each point at most maxYDifference below the highest. With maxY −0.1 and a
				// difference of 0.2, a point at −0.5 is raised to −0.3.
				if(pointPos.y < maxY - maxYDifference)
				{
					pointPos.y = Mathf.Clamp(pointPos.y, -0.6f, 0f);
					pointPos.y = maxY - maxYDifference;
					snapPoint[i].position = pointPos;
				}
			}

			bodyPos = ig.transform.position;
			// The body height is the mean of the three points; it lerps toward this height, but
			// snaps on a vehicle type change to avoid a jump.
			bodyPos.y = (snapPoint[0].transform.position.y + snapPoint[1].transform.position.y + snapPoint[2].transform.position.y) * 0.333f;
			if(lastType == tankController.vehicleType)
				ig.transform.position = Vector3.Lerp(ig.transform.position, bodyPos, d*10f);
			else{
				lastType = tankController.vehicleType;
				ig.transform.position = bodyPos; //evitar salto
			}
		}
		else
		{

			if(lastType != tankController.vehicleType)
				lastType = tankController.vehicleType;

			if(tankController.vehicleType == VehicleType.sky)
				ig.transform.localPosition = Vector3.up * ((0.5f - Mathf.Cos(Time.time*5f)) * 0.025f);
			else
				ig.transform.localPosition = Vector3.Lerp(ig.transform.localPosition, (tankController.vehicleType == VehicleType.water) ? Vector3.up * ig.inWaterHeight : Vector3.zero, d*10f);


			float impactTime = 0f;
			if(noiseImpactTimer > 0f){
				// Runs from 1 down to 0 over noiseImpactDuration, so the dent fades out linearly.
				impactTime = noiseImpactTimer / noiseImpactDuration;
			}
			noiseImpact = Mathf.Lerp(0f, noiseImpactMax, impactTime);

			for(int i = 0; i < arrayLength; i++)
			{
				// After the loop, noiseImpact holds the last point's value, which decides the
				// sky-vehicle branch below.
				noiseImpact = Mathf.Lerp(0f, impactPerPoint[i], impactTime);
				
				if(noiseImpact > 0f)
				{
					snapPoint[i].localPosition = originPosition[i] - Vector3.up * noiseImpact;
				}
				else if(tankController.vehicleType == VehicleType.ground){
					// Perlin output in [0, 1] maps to [−1, 1], so the offset stays within ±noise.
					snapPoint[i].localPosition = originPosition[i] + Vector3.up * ((1.0f - 2.0f * Mathf.PerlinNoise(snapPoint[i].position.x, snapPoint[i].position.z)) * noise);
				}
				else{
					snapPoint[i].localPosition = originPosition[i] + Vector3.up * (0.5f - Mathf.Sin(Time.time*(i+1))) * rotationAmount;
				}
			}
		}

		//follow phisics or boost
		if(tankController.vehicleType == VehicleType.sky && noiseImpact == 0f)
			ig.transform.up = Vector3.Slerp(ig.transform.up, (GetNormal() + Vector3.up * (tankController.tankSpeed*2f) + tankController.playerVelocity).normalized, d*5f) ;
		else
			ig.transform.up = GetNormal();

		// Combines the tilt set above with the vehicle's own rotation.
		ig.transform.rotation *= _transform.rotation;

		noiseImpactTimer -= d;

		if(noiseImpactTimer < 0f)
			noiseImpactTimer = 0f;
	}

	//calculate normal
	public Vector3 GetNormal() 
	{
		// The direction depends on point order. With points (0,0,0), (0,0,1) and (1,0,0), the
		// cross product is (0,1,0), pointing up.
		return Vector3.Cross((snapPoint[1].position - snapPoint[0].position), (snapPoint[2].position - snapPoint[0].position)).normalized;
	}

	public void ChangeNoise(float n)
	{
		// Update lerps noise toward the target until within 0.01.
		changinNoise = true;
		targetNoise = n;
	}

	public void AddImpactNoise(Vector3 dir, WeaponType type)
	{
		noiseImpactTimer = noiseImpactDuration;
		Vector3 point = _transform.position + dir;
		point.y = 0f;

		for(int i = 0; i < arrayLength; i++)
		{
			Vector3 relative = snapPoint[i].position;
			relative.y = 0f;

			float distance = (point-relative).magnitude;

			// The depth grows with each point's flat distance from the hit point, scaled by
			// noiseImpactMax and the weapon's force.
			impactPerPoint[i] = distance * noiseImpactMax * WeaponsData.Instance.GetForce(type);
		}
	}
}
