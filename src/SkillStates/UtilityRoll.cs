/*
 * Runs a dash skill that drives the body along the aim direction for a fixed 0.65 s, turning
 * slowly toward the aim while an overlap attack on "RollHitBox" strikes as it goes. The server
 * adds ArmorBoost for the dash, and OnExit removes it. The hitbox is enlarged by the rage area
 * multiplier and set back to its base size on exit. New hits trigger a short hit pause, impact
 * effects and rage and barrier notifications. At the end the authority hands off most of the dash
 * speed, flags post-dash gliding and returns to main.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;

namespace DordaRio.SkillStates;

public sealed class UtilityRoll : BaseSkillState
{
    /// <summary>
    /// Fixed length, not scaled by attack speed.
    /// </summary>
    private float _duration = 0.65f;
    private Vector3 _dashDir;
    private float _dashSpeed;
    private float _aoeMult = 1f;
    private float _hitPauseTimer;
    private float _stepVfxTimer;
    /// <summary>
    /// Records every health component hit during the dash, so only first hits count toward the
    /// pause, effects and barrier.
    /// </summary>
    private readonly HashSet<HealthComponent> _hitTargets = new();
    private bool _landedRage;
    private OverlapAttack? _attack;
    private ElronixRageController? _rage;
    private ElronixSoundPlayer? _sound;
    private Transform? _hitBoxT;
    private Vector3 _baseHitScale;

    public override void OnEnter()
    {
        base.OnEnter();

        Ray aimRay = GetAimRay();
        // Keeps the full 3D aim, so the dash can climb or dive.
        _dashDir = aimRay.direction.normalized;
        StartAimMode(aimRay, _duration, false);

        // Speed is at least 34. For example, a move speed of 7 gives 31.5, which rises to 34,
        // while 10 gives 45.
        _dashSpeed = Mathf.Max(34f, moveSpeedStat * 4.5f);
        _rage = characterBody.GetComponent<ElronixRageController>();
        _aoeMult = _rage ? _rage.GetAoeMultiplier() : 1f;

        if (NetworkServer.active && characterBody)
            characterBody.AddBuff(RoR2Content.Buffs.ArmorBoost);

        Transform? modelT = GetModelTransform();
        if (modelT)
        {
            ElronixAnimator anim = modelT.GetComponent<ElronixAnimator>();
            _sound = modelT.GetComponent<ElronixSoundPlayer>();
            // Stretch the authored roll so it spans this entity state.
            float rollClipDuration = ElronixAssetPack.PoseClips["roll"].Duration;
            SyncElronixAnimMsg.PlaySynced(characterBody, anim, "roll", 0.06f, rollClipDuration / _duration);
            _sound?.PlayRandom(new[] { "roll_1", "roll_2" }, 0.85f, 26f, 0.94f, 1.06f);
        }
        ElronixVFX.SpawnDashStart(transform.position, _dashDir, _aoeMult);

        HitBoxGroup? group = FindHitBoxGroup("RollHitBox");
        if (group && group.hitBoxes.Length > 0)
        {
            _hitBoxT = group.hitBoxes[0].transform;
            // OnExit sets the box back to this unscaled base size.
            _baseHitScale = new Vector3(3.0f, 2.4f, 3.4f);
            _hitBoxT.localScale = _baseHitScale * _aoeMult;
        }

        // The attack is built whenever the group exists, even if it has no hitboxes to resize.
        if (group)
        {
            _attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageStat * 6.0f,
                isCrit = RollCrit(),
                procCoefficient = 1.0f,
                hitBoxGroup = group,
                pushAwayForce = 2200f,
                forceVector = _dashDir * 1200f + Vector3.up * 550f,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // The hit pause freezes the body for 0.045 s and skips steering and attacks, while
        // fixedAge keeps running, so pauses shorten the distance covered rather than lengthening
        // the state.
        if (_hitPauseTimer > 0)
        {
            _hitPauseTimer -= Time.fixedDeltaTime;
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;
            return;
        }

        if (isAuthority && characterMotor)
        {
            Ray aimRay = GetAimRay();
            // Turns at most 1.8 radians per second toward the aim; at a 0.02 s step that is 0.036
            // radians per tick.
            Vector3 steeredDir = Vector3.RotateTowards(_dashDir, aimRay.direction.normalized, 1.8f * Time.fixedDeltaTime, 0f);
            _dashDir = steeredDir.normalized;
            // Ungrounding each tick stops the motor from snapping the dash to the floor.
            characterMotor.Motor.ForceUnground(0.1f);
            characterMotor.velocity = _dashDir * _dashSpeed;

            _stepVfxTimer -= Time.fixedDeltaTime;
            if (_stepVfxTimer <= 0f)
            {
                _stepVfxTimer = 0.09f;
                ElronixVFX.SpawnDashStep(transform.position, _dashDir, _aoeMult);
            }

            if (_attack != null)
            {
                // The knockback follows the dash's current direction as it steers.
                _attack.forceVector = _dashDir * 1200f + Vector3.up * 550f;
                List<HurtBox> results = new List<HurtBox>();
                if (_attack.Fire(results))
                {
                    bool damageThisTick = false;
                    int newHits = 0;
                    foreach (var hit in results)
                    {
                        // HashSet.Add returns false for a target already recorded, so repeat
                        // contacts are skipped.
                        if (!hit || !hit.healthComponent || !_hitTargets.Add(hit.healthComponent)) continue;
                        damageThisTick = true;
                        newHits++;
                    }
                    if (damageThisTick)
                    {
                        _hitPauseTimer = 0.045f;
                        _sound?.Play("roll_impact", 0.85f, 26f, 0.94f, 1.06f);
                        ElronixVFX.SpawnDashRamImpact(transform.position + _dashDir * 1.8f, _dashDir, _aoeMult);
                        // The landed-attack rage is granted once per roll; barrier notifications
                        // count new hits on every hitting tick.
                        if (!_landedRage) { _landedRage = true; _rage?.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack); }
                        _rage?.NotifyEnemyHitsForBarrierAuthority(newHits);
                    }
                }
            }
        }

        if (isAuthority && fixedAge >= _duration)
        {
            if (characterMotor)
            {
                // Carries 95 percent of the dash speed out of the state; when airborne and not
                // diving, upward speed is raised to at least 4.
                Vector3 exitVel = _dashDir * (_dashSpeed * 0.95f);
                if (!characterMotor.isGrounded && _dashDir.y > -0.15f)
                    exitVel.y = Mathf.Max(exitVel.y, 4f);
                characterMotor.velocity = exitVel;
                // Leaves air control off until the body collides with something.
                characterMotor.disableAirControlUntilCollision = true;
            }
            if (_rage) _rage.IsPostDashGliding = true;
            ElronixVFX.SpawnDashStep(transform.position, _dashDir, _aoeMult);
            outer.SetNextStateToMain();
        }
    }

    public override void OnExit()
    {
        // Server only; the buff is removed only if present.
        if (NetworkServer.active && characterBody && characterBody.HasBuff(RoR2Content.Buffs.ArmorBoost))
            characterBody.RemoveBuff(RoR2Content.Buffs.ArmorBoost);
        if (_hitBoxT) _hitBoxT.localScale = _baseHitScale;
        base.OnExit();
    }

    /// <summary>
    /// Skills of PrioritySkill level or higher can interrupt the roll.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
}
