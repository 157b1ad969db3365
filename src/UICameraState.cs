/*
 * Three camera modes: locked for the armory, interpolating back, and drag orbit.
 */
using UnityEngine;
using UnityEngine.UI;

public enum UICameraState { ArmoryLocked, InterpolatingBack, DragOrbit }
