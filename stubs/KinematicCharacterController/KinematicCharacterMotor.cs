// Stand-in for KinematicCharacterController's KinematicCharacterMotor: the capsule's size and forced ungrounding; CharacterMotor moves the body.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public float CapsuleRadius = 0.5f;
        public float CapsuleHeight = 2f;
        // Height of the capsule centre above the object's position.
        public float CapsuleYOffset;

        private float _ungroundUntil = float.NegativeInfinity;

        // True while a ForceUnground is in effect: no ground snapping.
        public bool MustUnground()
        {
            return HostLoop.Now < _ungroundUntil;
        }

        // Also sizes a CapsuleCollider on the same object, as the real motor does.
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            CapsuleRadius = radius;
            CapsuleHeight = Mathf.Max(height, radius * 2f);
            CapsuleYOffset = yOffset;
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule)
            {
                capsule.radius = CapsuleRadius;
                capsule.height = CapsuleHeight;
                capsule.center = new Vector3(0f, yOffset, 0f);
            }
        }

        public void ForceUnground(float time = 0.1f)
        {
            _ungroundUntil = Mathf.Max(_ungroundUntil, HostLoop.Now + time);
        }
    }
}
