// Stand-in for Unity's Rigidbody (UnityEngine): no solver; HostLoop moves it each frame after the
// FixedUpdate messages: gravity, drag, then position by velocity (and rotation by angularVelocity).
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public float drag { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force * (Time.fixedDeltaTime / mass);
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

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
