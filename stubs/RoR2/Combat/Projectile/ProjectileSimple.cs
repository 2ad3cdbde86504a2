// Stand-in for RoR2.Projectile's ProjectileSimple: flies forward at desiredForwardSpeed and is destroyed after lifetime.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        /// <summary>
        /// enableVelocityOverLifetime and oscillate are never read in this stub, so speed stays
        /// constant and the path stays straight. RoR2 uses them to vary speed over the lifetime and
        /// to sway the projectile sideways.
        /// </summary>
        public bool enableVelocityOverLifetime;
        public bool oscillate;

        private float _age;

        // The Rigidbody gets the velocity (A1 moves it); without one (or kinematic) the transform is moved here.
        private Rigidbody MovingBody
        {
            get
            {
                Rigidbody body = GetComponent<Rigidbody>();
                return body && !body.isKinematic ? body : null;
            }
        }

        public void SetForwardSpeed(float speed)
        {
            desiredForwardSpeed = speed;
            Rigidbody body = MovingBody;
            if (body)
            {
                body.velocity = transform.forward * speed;
            }
        }

        private void Start()
        {
            SetForwardSpeed(desiredForwardSpeed);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Rigidbody body = MovingBody;
            if (body)
            {
                if (updateAfterFiring)
                {
                    body.velocity = transform.forward * desiredForwardSpeed;
                }
            }
            else
            {
                transform.position += transform.forward * (desiredForwardSpeed * dt);
            }
            _age += dt;
            if (_age >= lifetime)
            {
                Destroy(gameObject);
            }
        }
    }
}
