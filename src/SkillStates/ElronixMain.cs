/*
 * Drives the character's normal per-frame behaviour. Update feeds motor velocity into the
 * animator's locomotion blend, jump rolls and footstep sounds. FixedUpdate, on the authority only,
 * lets input slowly steer a post-dash glide flagged on the rage controller. Both methods can clear
 * that shared flag.
 */
using UnityEngine;
using EntityStates;
using DordaRio.Components;

namespace DordaRio.SkillStates
{
    public sealed class ElronixMain : GenericCharacterMain
    {
        private ElronixAnimator _anim;
        private ElronixSoundPlayer _sound;
        private ElronixRageController _rage;
        private float _stepTimer;
        /// <summary>
        /// Reset to zero while grounded, so any rise in jumpCount while airborne marks a new jump.
        /// </summary>
        private int _lastJumpCount;

        public override void OnEnter()
        {
            base.OnEnter();
            _rage = characterBody ? characterBody.GetComponent<ElronixRageController>() : null;
            var modelTransform = GetModelTransform();
            if (modelTransform)
            {
                _anim = modelTransform.GetComponent<ElronixAnimator>();
                _sound = modelTransform.GetComponent<ElronixSoundPlayer>();
            }
        }

        public override void Update()
        {
            base.Update();
            if (!_anim || !characterBody) return;

            // Without a motor the character counts as grounded with zero speed, so no jump rolls
            // or footsteps fire.
            bool grounded = !characterMotor || characterMotor.isGrounded;
            int jumps = characterMotor ? characterMotor.jumpCount : 0;
            // A new air jump also ends any post-dash glide and restores air control.
            if (!grounded && jumps > _lastJumpCount)
            {
                _anim.TriggerJumpRoll();
                if (_rage != null && _rage.IsPostDashGliding)
                {
                    _rage.IsPostDashGliding = false;
                    if (characterMotor) characterMotor.disableAirControlUntilCollision = false;
                }
            }
            _lastJumpCount = grounded ? 0 : jumps;

            float speed = characterMotor
                ? new Vector3(characterMotor.velocity.x, 0f, characterMotor.velocity.z).magnitude
                : 0f;
            // Horizontal speed as a multiple of base move speed, with the divisor floored at 1.
            // For example, 14 at base 7 gives 2.
            float locomotionSpeed = speed / Mathf.Max(1f, characterBody.baseMoveSpeed);
            _anim.SetLocomotion(grounded, locomotionSpeed);

            if (grounded && speed > 1.5f)
            {
                // The countdown rate is clamped to 0.4–1.6. At locomotionSpeed 2 the rate is 1.1,
                // giving a step about every 0.44 s.
                _stepTimer -= Time.deltaTime * Mathf.Clamp(locomotionSpeed * 0.55f, 0.4f, 1.6f);
                if (_stepTimer <= 0f)
                {
                    _stepTimer = 0.48f;
                    _sound?.PlayRandom(new[] { "step_1", "step_2" }, 0.48f, 24f, pitchMin: 0.94f, pitchMax: 1.06f);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || characterMotor == null || _rage == null || !_rage.IsPostDashGliding)
                return;

            // Landing, or air control being restored elsewhere, ends the glide.
            if (characterMotor.isGrounded || !characterMotor.disableAirControlUntilCollision)
            {
                _rage.IsPostDashGliding = false;
                return;
            }

            if (inputBank && inputBank.moveVector.sqrMagnitude > 0.05f)
            {
                var v = characterMotor.velocity;
                var horiz = new Vector3(v.x, 0f, v.z);
                var chosen = new Vector3(inputBank.moveVector.x, 0f, inputBank.moveVector.z).normalized;
                if (horiz.sqrMagnitude > 4f)
                {
                    Vector3 axis = horiz.normalized;
                    // Input pointing roughly 123° or more away from travel cancels the glide
                    // instead of turning it.
                    if (Vector3.Dot(axis, chosen) < -0.55f)
                    {
                        characterMotor.disableAirControlUntilCollision = false;
                        _rage.IsPostDashGliding = false;
                        return;
                    }

                    const float steerSpeed = 1.2f;
                    // Turns at most 1.2 rad per second toward the input, keeping horizontal speed
                    // and vertical velocity unchanged.
                    Vector3 rotated = Vector3.RotateTowards(axis, chosen, steerSpeed * Time.fixedDeltaTime, 0f) * horiz.magnitude;
                    characterMotor.velocity = new Vector3(rotated.x, v.y, rotated.z);
                }
            }
        }
    }
}
