// Stand-in for RoR2's effect components (EffectComponent, VFXAttributes, ShakeEmitter, Wave, AntiGravityForce), holding their values.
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

        public float Evaluate(float t)
        {
            return Mathf.Sin(2f * Mathf.PI * (frequency * t + cycleOffset)) * amplitude;
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public string soundName;
        public bool positionAtReferencedTransform;
        public bool parentToReferencedTransform;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Low,
            Medium,
            Always
        }

        public enum VFXIntensity
        {
            Low,
            Medium,
            High
        }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    // A camera shake source; nothing shakes, it only lives for its duration.
    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration = 1f;
        public float radius = 10f;
        public bool scaleShakeRadiusWithLocalScale;
        public bool shakeOnStart = true;

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            ShakeEmitter emitter = go.AddComponent<ShakeEmitter>();
            emitter.wave = wave;
            emitter.duration = duration;
            emitter.radius = radius;
            emitter.scaleShakeRadiusWithLocalScale = scaleShakeRadiusWithLocalScale;
            UnityEngine.Object.Destroy(go, duration);
            return emitter;
        }
    }

    // Cancels a share of gravity on the object's Rigidbody.
    public class AntiGravityForce : MonoBehaviour
    {
        public Rigidbody rb;
        public float antiGravityCoefficient = 1f;

        private void FixedUpdate()
        {
            Rigidbody body = rb ? rb : GetComponent<Rigidbody>();
            if (body && body.useGravity && !body.isKinematic)
            {
                body.velocity -= Physics.gravity * (antiGravityCoefficient * Time.fixedDeltaTime);
            }
        }
    }
}
