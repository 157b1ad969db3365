/*
 * Each frame, draws a two-point line from the machine gun 20 units along this transform's forward
 * axis; on non-owned players, Start disables the line and this component.
 */
using UnityEngine;
using System;

[System.Serializable]
[RequireComponent(typeof(LineRenderer))]
public class AimLine : MonoBehaviour {

	[Header("Aim Line")]
	[SerializeField]
	private Transform machineGun;
	LineRenderer line;

	void Awake () {
		line = GetComponent<LineRenderer>();
	}
	
	void Start () {
		if(!transform.parent.gameObject.GetPhotonView().isMine){
			line.enabled = false;
			this.enabled = false;
		}
	}
	
	void Update () {
		line.SetPosition(0, machineGun.position);
		line.SetPosition(1, machineGun.position + transform.forward * 20f);
	}

}
