// Stand-in for UnityEngine (animation): Animator that records the states and parameters it was given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed = 1f;

        // Last state asked for with Play, and the parameters set (host/test inspection).
        [NonSerialized] public string currentState;
        [NonSerialized] public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { currentState = stateName; }

        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
    }
}
