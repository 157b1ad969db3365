/*
 * Publishes the awakened counter through a static field for global access.
 */
using Extentions;
using UnityEngine;

public class FuelCounter : ScoreCounterBase {



	public static FuelCounter Instance = null;

	// Use this for initialization
	protected override void Awake () {
		base.Awake ();
		// Set after base setup; any later Awake replaces it.
		Instance = this;
	}
}
