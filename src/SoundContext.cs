/*
 * Holds one listener's computed sound factors so HornSoundEngine can pass them from Play to
 * SpawnSound and the shadow coroutine; since it is a struct, each receiver gets its own copy.
 */
using UnityEngine;

namespace MyCoolMod
{
    public struct SoundContext
    {
        public Vector3 hornPos;
        public Vector3 listenerPos;
        public Vector3 hornForward;
        public float distance;
        public float dist01;
        public float directionMul;
        public float headMul;
        public bool isSelf;
        public bool isReply;
        public bool obstructed;
        public float echoStrength;
        public float weatherCutoffMul;
        public HornSignalType signalType;
    }
}
