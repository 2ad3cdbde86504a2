// Stand-in for Unity's Rigidbody (UnityEngine): no solver; HostLoop moves it each frame after the
// FixedUpdate messages: gravity, drag, then position by velocity (and rotation by angularVelocity).
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        ContinuousDynamic = 2,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }

        internal void Move(float dt)
        {
            if (isKinematic)
            {
                return;
            }
            var v = velocity;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v *= 1f / (1f + drag * dt);
            velocity = v;
            transform.position += v * dt;
            var w = angularVelocity;
            float speed = w.magnitude;
            if (speed > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, w / speed) * transform.rotation;
            }
        }
    }
}
