/*
 * Implements the primary skill as a three-step melee combo; SteppedSkillDef calls SetStep before
 * OnEnter. OnEnter turns attack speed into swing timings, plays a rate-scaled clip, enlarges the
 * hitbox by the rage AoE multiplier and builds one OverlapAttack. FixedUpdate drives a lunge on
 * the authority toward a target in the aim cone, or straight ahead. It fires the attack once at
 * the hit time, reports hits to the rage controller and returns to the main state. OnExit turns
 * off the pillar trail and resets the hitbox scale.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using RoR2.Skills;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;

namespace DordaRio.SkillStates
{
    /// <summary>
    /// Intentional, readable melee: slight commit, one clean hit window.
    /// </summary>
    public sealed class PrimaryCleave : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Only 2 gets finisher timing, damage and interrupt rules. The clip switch plays the
        /// finisher clip for any value other than 0 or 1.
        /// </summary>
        public int StepIndex;

        // Step 2 finisher is visibly different: slower commit,
        // bigger arc, bigger knock-up. Steps 0/1 stay
        // quick and punchy.
        private float _animDuration;
        /// <summary>
        /// State length. For the finisher it runs past _animDuration by the recovery time, and for
        /// other steps the two are equal.
        /// </summary>
        private float _duration;
        private float _hitTime;
        private float _lungeStartTime;
        private float _lungeEndTime;
        private bool _lungeStarted;
        /// <summary>
        /// Set when an enemy is already close at lunge start, or when the lunge reaches its target.
        /// While set, the forward lunge is suppressed.
        /// </summary>
        private bool _blockedByCloseEnemy;
        private bool _hasFired;
        private Vector3 _flatAimDir;
        private HurtBox _lungeTarget;
        private OverlapAttack _attack;
        private ElronixAnimator _anim;
        private ElronixSoundPlayer _sound;
        private ElronixRageController _rage;

        // Restore the hitbox local-scale mutation in OnExit.
        private Transform _hitBoxT;
        /// <summary>
        /// OnExit writes this fixed scale back, not whatever scale the hitbox had before the swing.
        /// </summary>
        private Vector3 _baseHitScale;

        public void SetStep(int i) => StepIndex = i;

        public override void OnEnter()
        {
            base.OnEnter();

            bool isFinisher = (StepIndex == 2);
            // The 0.25 floor caps every timing at four times its base value. At attack speed 2, a
            // basic swing's animation lasts 0.49 s.
            float aspd = Mathf.Max(0.25f, attackSpeedStat);

            // Per-step commitment profile. Finisher is the heavy swing:
            // longer wind-up and extra recovery. Damage is 2x the basic swing.
            if (isFinisher)
            {
                // At attack speed 1 the finisher animation lasts 1.15 s and the state 1.30 s. The
                // lunge runs from 0.207 s to 0.506 s and the hit lands at 0.437 s, inside the
                // lunge.
                _animDuration = 1.15f / aspd;
                _duration     = _animDuration + 0.15f / aspd;   // extra recovery
                _lungeStartTime = _animDuration * 0.18f;
                _hitTime        = _animDuration * 0.38f;
                _lungeEndTime   = _animDuration * 0.44f;
            }
            else
            {
                _animDuration = 0.98f / aspd;
                _duration     = _animDuration;
                _hitTime        = _animDuration * 0.48f;
                _lungeStartTime = _animDuration * 0.24f;
                _lungeEndTime   = _animDuration * 0.56f;
            }

            var ray = GetAimRay();
            // Aim mode outlasts the state by 0.25 s.
            StartAimMode(ray, _duration + 0.25f, false);

            var flat = new Vector3(ray.direction.x, 0f, ray.direction.z);
            // When aiming almost straight up or down the flattened vector is near zero, so the
            // body's forward is used instead.
            _flatAimDir = flat.sqrMagnitude >= 0.0001f ? flat.normalized : transform.forward;

            _rage = characterBody.GetComponent<ElronixRageController>();
            // Read once here to size the hitbox. With a multiplier of 1.5, a finisher uses 1.77.
            float aoe = _rage ? _rage.GetAoeMultiplier() : 1f;

            // Finisher always gets a bigger area, even in base form.
            if (isFinisher) aoe *= 1.18f;

            var modelT = GetModelTransform();
            if (modelT)
            {
                _anim  = modelT.GetComponent<ElronixAnimator>();
                _sound = modelT.GetComponent<ElronixSoundPlayer>();
                string clip;
                switch (StepIndex) { case 0: clip = "cleave_left"; break; case 1: clip = "cleave_right"; break; default: clip = "cleave_finisher"; break; }
                // Normalise clip playback so the animation completes exactly at _animDuration.
                float rate = ElronixAssetPack.PoseClips[clip].Duration / _animDuration;
                SyncElronixAnimMsg.PlaySynced(characterBody, _anim, clip, 0.08f, rate);

                // OnExit turns the trail off.
                _anim?.SetPillarTrail(true, aoe);

                _sound?.PlayRandom(new[] { "swing_1", "swing_2", "swing_3" },
                    volume: 0.85f, maxDistance: 26f, pitchMin: 0.94f, pitchMax: 1.06f);
            }

            var hitBoxGroup = FindHitBoxGroup("CleaveHitBox");
            if (hitBoxGroup && hitBoxGroup.hitBoxes.Length > 0)
            {
                _hitBoxT = hitBoxGroup.hitBoxes[0].transform;
                // Width and length scale fully, height only halfway. At aoe 1.77 the scale is 8.85
                // × 3.878 × 8.496.
                _baseHitScale = new Vector3(5f, 2.8f, 4.8f);
                _hitBoxT.localScale = new Vector3(
                    _baseHitScale.x * aoe,
                    _baseHitScale.y * Mathf.Lerp(1f, aoe, 0.5f),
                    _baseHitScale.z * aoe);
            }

            // Damage is 3x damageStat, or 6x for the finisher. Crit is rolled once, at state
            // entry.
            _attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageStat * (isFinisher ? 6.0f : 3.0f),
                isCrit = RollCrit(),
                procCoefficient = 1f,
                hitBoxGroup = hitBoxGroup,
                // Finisher sends enemies farther and harder.
                pushAwayForce = isFinisher ? 2100f : 750f,
                forceVector = _flatAimDir * (isFinisher ? 950f : 320f) + Vector3.up * (isFinisher ? 380f : 110f),
                damageType = DamageType.Generic,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The target is chosen once, at lunge start, using a fresh aim ray.
            if (isAuthority && !_lungeStarted && fixedAge >= _lungeStartTime)
            {
                _lungeStarted = true;
                var ray = GetAimRay();
                var aimFlat = new Vector3(ray.direction.x, 0f, ray.direction.z);
                if (aimFlat.sqrMagnitude > 0.0001f) _flatAimDir = aimFlat.normalized;

                // If a close enemy is reported, no target is chosen and the swing gets no forward
                // lunge.
                _blockedByCloseEnemy = SpecialSpinSlam.HasCloseEnemyInCone(
                    characterBody, GetTeam(), ray, 60f, 1f);
                _lungeTarget = _blockedByCloseEnemy
                    ? null
                    : SpecialSpinSlam.FindGapCloseTarget(
                        characterBody, GetTeam(), ray,
                        60f,
                        BullseyeSearch.SortMode.Angle);
            }

            if (isAuthority && characterMotor && fixedAge >= _lungeStartTime && fixedAge <= _lungeEndTime)
            {
                // t runs from 0 to 1 across the lunge window. The Max guards against a zero-length
                // window.
                float t = (fixedAge - _lungeStartTime) / Mathf.Max(0.01f, _lungeEndTime - _lungeStartTime);
                if (_lungeTarget && _lungeTarget.healthComponent && _lungeTarget.healthComponent.alive)
                {
                    float edgeDist = SpecialSpinSlam.GetHorizontalEdgeDistance(transform.position, _lungeTarget);
                    // The lunge stops 1 unit short of the target's edge. Once inside that range it
                    // drops the target and marks the swing blocked, so it stops pushing forward.
                    if (edgeDist > 1f)
                    {
                        Vector3 toTarget = _lungeTarget.transform.position - transform.position;
                        Vector3 flatTo = new Vector3(toTarget.x, 0f, toTarget.z);
                        if (flatTo.sqrMagnitude > 0.0001f) flatTo = flatTo.normalized; else flatTo = _flatAimDir;
                        // Speed eases from 32 to 10, then is capped so one step does not
                        // overshoot. With edgeDist 1.5 and a 0.02 s tick, the divisor is 0.04 and
                        // the cap is 12.5.
                        float speed = Mathf.Lerp(32f, 10f, t);
                        speed = Mathf.Min(speed, (edgeDist - 1f) / Mathf.Max(Time.fixedDeltaTime * 2f, 0.04f));
                        float yVel = characterMotor.velocity.y;
                        // Lift is added only for targets more than 1.2 above, capped at 14. A
                        // target 2 units up gives 7.
                        if (toTarget.y > 1.2f) yVel = Mathf.Max(yVel, Mathf.Min(14f, toTarget.y * 3.5f));
                        characterMotor.velocity = new Vector3(flatTo.x * speed, yVel, flatTo.z * speed);
                    }
                    else
                    {
                        _lungeTarget = null;
                        _blockedByCloseEnemy = true;
                    }
                }
                else if (!_blockedByCloseEnemy)
                {
                    // With no target, it slides along the aim on the same speed curve, keeping
                    // vertical velocity.
                    float fwd = Mathf.Lerp(32f, 10f, t);
                    characterMotor.velocity = new Vector3(_flatAimDir.x * fwd, characterMotor.velocity.y, _flatAimDir.z * fwd);
                }
            }

            // Runs on every peer so the finisher VFX and sound play everywhere. Only the authority
            // deals damage.
            if (!_hasFired && fixedAge >= _hitTime)
            {
                _hasFired = true;
                bool isFinisherFire = (StepIndex == 2);
                // Read again here, so the VFX size can differ from the hitbox scale if the
                // multiplier changed since OnEnter.
                float aoe = _rage ? _rage.GetAoeMultiplier() : 1f;

                if (isFinisherFire)
                {
                    // Finisher smash at the thrust point; scales with the AoE multiplier.
                    ElronixVFX.SpawnFinisherSmash(transform.position + _flatAimDir * 4.4f, _flatAimDir, 5.5f * aoe, aoe);
                    _sound?.Play("finisher_slam", volume: 0.85f, maxDistance: 26f, pitchMin: 0.94f, pitchMax: 1.06f);
                }

                if (isAuthority)
                {
                    var hits = new List<HurtBox>();
                    // The impact burst is placed at the first hurtbox the attack reports.
                    if (_attack.Fire(hits) && hits.Count > 0)
                    {
                        _sound?.PlayRandom(new[] { "impact_1", "impact_2", "impact_3" },
                            volume: 0.85f, maxDistance: 26f, pitchMin: 0.94f, pitchMax: 1.06f);
                        ElronixVFX.SpawnImpactBurst(hits[0].transform.position, 2.2f * aoe);
                        // Rage gain is a flat amount per swing, while the barrier notification
                        // gets the number of hurtboxes hit.
                        _rage?.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack);
                        _rage?.NotifyEnemyHitsForBarrierAuthority(hits.Count);
                    }
                }
            }

            // Only the authority ends the state.
            if (isAuthority && fixedAge >= _duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            _anim?.SetPillarTrail(false);
            // Skipped when no hitbox group was found, because _hitBoxT is then null.
            if (_hitBoxT) _hitBoxT.localScale = _baseHitScale;
            base.OnExit();
        }

        // Finisher: block interrupts briefly after the hit fires so the damage frame lands.
        // Other steps: allow any interrupt once the animation is 70% complete.
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            if (StepIndex == 2)
            {
                // At attack speed 1 this window ends at 0.557 s; until then only PrioritySkill can
                // interrupt. A basic swing allows any interrupt from 0.686 s.
                float finisherHitWindowEnd = _hitTime + 0.12f / Mathf.Max(0.25f, attackSpeedStat);
                return fixedAge >= finisherHitWindowEnd ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
            }

            return fixedAge >= _duration * 0.7f ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}
