// Stand-in for RoR2's effect components (EffectComponent, VFXAttributes, ShakeEmitter, Wave, AntiGravityForce): empty or plain, no effect is shown.
using System;
using UnityEngine;

namespace RoR2
{
    [Serializable]
    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    public class EffectComponent : MonoBehaviour
    {
    }

    public class VFXAttributes : MonoBehaviour
    {
    }

    // A camera shake source; nothing shakes, it only lives for its duration.
    public class ShakeEmitter : MonoBehaviour
    {
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            ShakeEmitter emitter = go.AddComponent<ShakeEmitter>();
            UnityEngine.Object.Destroy(go, duration);
            return emitter;
        }
    }

    public class AntiGravityForce : MonoBehaviour
    {
    }
}
