/*
 * Emits trail particles by hand, since Awake switches off the system's automatic emission. In
 * distance mode it adds up how far the object moves each frame. Once that reaches one particle
 * spacing, it spreads the due particles along the path since the last emission. In time mode it
 * emits one particle per interval. It can also keep the particles' start rotation tied to the
 * object's yaw.
 */
using UnityEngine;
using System;

[System.Serializable]
[RequireComponent(typeof(ParticleSystem))]
public class TrailEmitter : MonoBehaviour {

	[Header("By Distance")]
	[SerializeField]
	private bool emitByDistance = true;
	[SerializeField]
	private int rateOverDistance;
	[Header("By Time")]
	[SerializeField]
	private bool emitByTime;
	[SerializeField]
	private int rateOverTime;

	/// <summary>
	/// Per-frame moves of this length or more are not added, so a teleport does not spawn a burst
	/// of particles.
	/// </summary>
	private float maxDist = 9f;
	private float dist;
	private Vector3 lastPos;
	private Vector3 lastEmitPos;
	private Transform _transform;
	private float deltaByDistance;

	[Header("Force Rotation")]
	[SerializeField]
	private bool localRotationToWorld = true;
	private float initialRotation;
	private ParticleSystem.MainModule mainMod;
	private ParticleSystem.MinMaxCurve minMax;

	private float deltaByTime = 0.1f;
	private float timer;

	Vector3 p = Vector3.zero;

	private ParticleSystem.EmitParams emitParams;
	ParticleSystem ps;

	void Awake () {
		_transform = transform;
		ps = GetComponent<ParticleSystem>();
		ParticleSystem.EmissionModule emission = ps.emission;
		emission.enabled = false;


		mainMod = ps.main;
		initialRotation = mainMod.startRotationZ.constant;
		emitParams = new ParticleSystem.EmitParams();
		emitParams.position = Vector3.zero;

		Setup();
	}

	void OnEnable()
	{
		Setup();
	}

	/// <summary>
	/// Called from both Awake and OnEnable. This recomputes spacings and re-bases the positions, so
	/// movement while disabled is not counted. A rate of zero keeps the previous spacing.
	/// </summary>
	void Setup()
	{
		if(rateOverDistance != 0)
			deltaByDistance = 1f/rateOverDistance;

		if(rateOverTime != 0)
			deltaByTime = 1f/rateOverTime;
		
		lastPos = transform.position;
		lastEmitPos = lastPos;
		timer = 0f;
		dist = 0f;
	}
		
	float fraction;
	void Update () {
		
		if(emitByDistance)
		{
			Vector3 pos = _transform.position;
		
			float d = (lastPos - pos).magnitude;

			if(d < maxDist)
				dist += d;
			
			lastPos = pos;

			// A rate of zero leaves the spacing at zero and emits nothing by distance.
			if(deltaByDistance > 0f && dist >= deltaByDistance)
			{
				// With a rate of 10 the spacing is 0.1, so dist 0.35 gives div 3. Particles go at
				// fractions 0, 1/3 and 2/3 from lastEmitPos toward pos.
				int div = Mathf.FloorToInt(dist/deltaByDistance);
			
				if(div > 1)
				{
					for(int i = 0; i < div; i++){
			
						fraction = (float)i / div;

						p.x = lastEmitPos.x + (pos.x - lastEmitPos.x) * fraction;
						p.y = lastEmitPos.y + (pos.y - lastEmitPos.y) * fraction;
						p.z = lastEmitPos.z + (pos.z - lastEmitPos.z) * fraction;

						emitParams.position = p;
					
						ps.Emit(emitParams, 1);
					}
				}
				else{
					
					// A single due particle uses the system's own emit position rather than an
					// interpolated one.
					ps.Emit(1);
				}

				lastEmitPos = pos;
				// Any distance left over past the last whole spacing is dropped, not carried
				// forward.
				dist = 0f;
			}
		}

		if(emitByTime)
		{
			
			timer += Time.deltaTime;
			if(timer >= deltaByTime)
			{
				// Resetting to zero rather than subtracting means at most one particle per frame,
				// even after a long frame.
				timer = 0f;
				ps.Emit(1);
			}
		}

		//para que no se mueva con la rotacion
		if(localRotationToWorld)
		{
			// Start rotation is in radians: a yaw of 90° gives -(180 − 90)° = -90°, or −π/2.
			initialRotation = -(180f - _transform.rotation.eulerAngles.y) * Mathf.Deg2Rad;

			minMax = mainMod.startRotationZ;
			minMax.constant = initialRotation;
			// MainModule writes through to the particle system, so assigning the edited curve back
			// applies it to new particles.
			mainMod.startRotationZ = minMax;
		}
	}

}
