// Stand-in for RoR2's CharacterMotor: velocity, gravity, ground from the world layer and jumps, without the KCC solver (no walls or slopes).
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        private const float GroundEpsilon = 0.05f;

        public Vector3 velocity;
        // Desired horizontal direction; the target velocity is moveDirection * body.moveSpeed.
        public Vector3 moveDirection;
        public int jumpCount;
        public bool disableAirControlUntilCollision;
        // Share of the acceleration available in the air.
        public float airControl = 0.25f;
        public bool useGravity = true;

        public bool isGrounded { get; private set; }

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        public CharacterBody body => GetComponent<CharacterBody>();

        // Horizontal velocity from moveDirection (normalized) at the body's speed; vertical from its jump power.
        public void Jump(float horizontalMultiplier, float verticalMultiplier, bool vault = false)
        {
            CharacterBody b = body;
            Vector3 direction = new Vector3(moveDirection.x, 0f, moveDirection.z);
            if (direction.sqrMagnitude > 1f)
            {
                direction.Normalize();
            }
            float speed = b ? b.moveSpeed : 0f;
            float power = b ? b.jumpPower : 0f;
            velocity = direction * (speed * horizontalMultiplier);
            velocity.y = power * verticalMultiplier;
            jumpCount++;
            isGrounded = false;
            KinematicCharacterMotor motor = Motor;
            if (motor)
            {
                motor.ForceUnground(0.1f);
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody b = body;
            float speed = b ? b.moveSpeed : 0f;
            float accel = b ? b.acceleration : 0f;

            float control = isGrounded ? 1f : (disableAirControlUntilCollision ? 0f : airControl);
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 target = new Vector3(moveDirection.x, 0f, moveDirection.z) * speed;
            horizontal = Vector3.MoveTowards(horizontal, target, accel * control * dt);
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;
            if (!isGrounded && useGravity)
            {
                velocity += Physics.gravity * dt;
            }

            transform.position += velocity * dt;
            UpdateGround();
        }

        // Raycast down from the capsule centre on the world layer, reaching GroundEpsilon below the feet: a hit (when not rising
        // or forced off the ground) snaps the feet onto it. Forced off the ground, the feet still never sink below it.
        private void UpdateGround()
        {
            KinematicCharacterMotor motor = Motor;
            float halfHeight = motor ? motor.CapsuleHeight * 0.5f : 1f;
            float yOffset = motor ? motor.CapsuleYOffset : 0f;
            bool wasGrounded = isGrounded;
            isGrounded = false;
            Vector3 centre = transform.position + Vector3.up * yOffset;
            if (!Physics.Raycast(centre, Vector3.down, out RaycastHit hit, halfHeight + GroundEpsilon, (int)LayerIndex.world.mask))
            {
                return;
            }
            Vector3 position = transform.position;
            float standingY = hit.point.y + halfHeight - yOffset;
            if (velocity.y > 0f || (motor && motor.MustUnground()))
            {
                if (position.y < standingY)
                {
                    transform.position = new Vector3(position.x, standingY, position.z);
                    velocity.y = Mathf.Max(0f, velocity.y);
                }
                return;
            }
            position.y = standingY;
            transform.position = position;
            velocity.y = 0f;
            isGrounded = true;
            if (!wasGrounded)
            {
                jumpCount = 0;
                disableAirControlUntilCollision = false;
            }
        }
    }
}
