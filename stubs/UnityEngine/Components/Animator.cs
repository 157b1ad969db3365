// Stand-in for UnityEngine (animation): Animator that records the state it was told to play.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Last state asked for with Play (host/test inspection).
        [NonSerialized] public string currentState;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { currentState = stateName; }
    }
}
