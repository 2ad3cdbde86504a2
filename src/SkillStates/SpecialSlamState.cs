/*
 * Runs a ground slam skill state in a regular or mega variant. On entry it fixes a flat aim
 * direction, scales its timeline by attack speed and starts the synced slam animation, trail and
 * sound. Before impact each fixed tick keeps re-reading aim, and the authority latches a gap-close
 * target at the lunge start and drives the motor toward it, or straight ahead, across the lunge
 * window. At impact the authority fires a surround blast, then passes a hitbox-sweeping callback
 * and a reset callback to the wave effect, which moves the shared "WaveHitBox" along the wave.
 * Once the full duration passes, the authority returns to the main state.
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

public sealed class SpecialSlamState : BaseSkillState
{
    /// <summary>
    /// Selects the variant: longer timing, bigger area, triple damage and stronger force when true.
    /// SpecialSpinSlam sets it to true after a spin and to false on a quick release.
    /// </summary>
    public bool IsMega;

    // Generation counter per fire, so only the latest wave resets the shared hitbox.
    private static int _waveGen = 0;

    /// <summary>
    /// This field and the three time marks below are in seconds, compared against fixedAge.
    /// </summary>
    private float _duration;
    private float _impactTime;
    private float _lungeStartTime;
    private float _lungeEndTime;
    private bool _lungeStarted;
    private bool _hasSlammed;
    private Vector3 _aimDir;
    /// <summary>
    /// Null means the lunge falls back to a plain forward push along _aimDir; it is also cleared
    /// once the target's edge is within 1 m.
    /// </summary>
    private HurtBox? _lungeTarget;
    private ElronixRageController? _rage;
    private ElronixSoundPlayer? _sound;
    private ElronixAnimator? _anim;

    public override void OnEnter()
    {
        base.OnEnter();

        _rage = characterBody.GetComponent<ElronixRageController>();
        Ray aimR = GetAimRay();
        // Flattened to the XZ plane so the lunge and wave stay horizontal; aiming almost straight
        // up or down leaves a near-zero vector, so the body's forward is used instead.
        _aimDir = new Vector3(aimR.direction.x, 0f, aimR.direction.z);
        if (_aimDir.sqrMagnitude < 0.0001f) _aimDir = transform.forward;
        _aimDir.Normalize();
        StartAimMode(aimR, 1f, false);

        // Only the authority, and only for the mega variant, sets the special skill's recharge
        // stopwatch back by 3 seconds.
        if (isAuthority && IsMega && skillLocator && skillLocator.special)
            skillLocator.special.rechargeStopwatch -= 3f;

        // Regular slam 0.72s, mega slam 0.85s
        _duration = (IsMega ? 0.85f : 0.72f) / Mathf.Max(0.25f, attackSpeedStat);
        // Attack speed is floored at 0.25, so the state lasts at most four times its base length.
        // At attack speed 1 the mega slam lasts 0.85 s, lunges from 0.34 to 0.493 and lands at
        // 0.4675.
        if (IsMega)
        {
            _impactTime = _duration * 0.55f;
            // short windup lunge toward the aim target
            _lungeStartTime = _duration * 0.40f;
            _lungeEndTime = _duration * 0.58f;
        }
        else
        {
            // At attack speed 1 the regular slam lasts 0.72 s, lunges from 0.288 to 0.468 and
            // lands at 0.4536. In both variants the lunge ends just after impact.
            _impactTime = _duration * 0.63f;
            // short windup lunge toward the aim target
            _lungeStartTime = _duration * 0.40f;
            _lungeEndTime = _duration * 0.65f;
        }

        // Read here only to size the trail; the impact reads the multiplier again, so a change
        // during windup still affects the hit.
        float aoeMult = _rage ? _rage.GetAoeMultiplier() : 1f;

        Transform? modelT = GetModelTransform();
        if (modelT)
        {
            _anim = modelT.GetComponent<ElronixAnimator>();
            _sound = modelT.GetComponent<ElronixSoundPlayer>();
            string animState = IsMega ? "mega_slam" : "slam";
            float slamClipDuration = ElronixAssetPack.PoseClips[animState].Duration;
            // Playback speed is clip length over state length, so the clip ends with the state.
            // For example, a 1.2 s clip over 0.72 s plays at about 1.67x.
            SyncElronixAnimMsg.PlaySynced(characterBody, _anim, animState, 0.05f, slamClipDuration / _duration);
            _anim?.SetPillarTrail(true, aoeMult);
            _sound?.Play(IsMega ? "spin_slam" : "heavy_slam_1", 0.85f, 26f, 0.94f, 1.06f);
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        // Aim is followed only until the slam lands; after that the direction used for the wave
        // stays fixed.
        if (!_hasSlammed)
        {
            // Track aim for the wave/slam direction.
            Ray aimR = GetAimRay();
            Vector3 newAimDir = new(aimR.direction.x, 0f, aimR.direction.z);
            if (newAimDir.sqrMagnitude > 0.0001f) _aimDir = newAimDir.normalized;
            StartAimMode(aimR, 0.5f, false);

            // Latch a short gap-close target during the windup so the slam leaps toward the
            // aim-cone target rather than only toward the model's forward.
            if (isAuthority && !_lungeStarted && fixedAge >= _lungeStartTime)
            {
                _lungeStarted = true;
                // Looks for an enemy within 24 m inside a 45 degree cone and returns the one
                // closest in angle whose edge is more than 1 m away, or null.
                _lungeTarget = SpecialSpinSlam.FindGapCloseTarget(characterBody, GetTeam(), aimR, 45f, BullseyeSearch.SortMode.Angle);
            }
        }

        // Runs on the authority only, over an inclusive window, and may keep pushing for a tick or
        // two after impact.
        if (isAuthority && characterMotor && fixedAge >= _lungeStartTime && fixedAge <= _lungeEndTime)
        {
            // t rises from 0 to 1 across the window; the 0.01 floor guards against a zero-length
            // window.
            float t = (fixedAge - _lungeStartTime) / Mathf.Max(0.01f, _lungeEndTime - _lungeStartTime);
            if (_lungeTarget && _lungeTarget.healthComponent && _lungeTarget.healthComponent.alive)
            {
                // Capsule radius edge compensation for gap-closers
                float edgeDist = SpecialSpinSlam.GetHorizontalEdgeDistance(transform.position, _lungeTarget);

                // Once the target is within 1 m, it is dropped and no velocity is set this tick;
                // the remaining ticks in the window use the forward fallback.
                if (edgeDist > 1.0f)
                {
                    Vector3 diff = _lungeTarget.transform.position - transform.position;
                    Vector3 planarDir = new(diff.x, 0f, diff.z);
                    planarDir = planarDir.sqrMagnitude > 0.0001f ? planarDir.normalized : _aimDir;

                    // Speed eases from 34 to 12 but is capped so that roughly two ticks of travel
                    // stop near 1 m from the edge. For example, with edgeDist 2 and a 0.02 s step
                    // the cap is 1 / 0.04 = 25, so at t = 0 the speed is 25.
                    float speed = Mathf.Min(Mathf.Lerp(34f, 12f, t), (edgeDist - 1f) / Mathf.Max(Time.fixedDeltaTime * 2f, 0.04f));

                    float vY = characterMotor.velocity.y;
                    // For a raised target, vertical speed becomes 3.5 times the height difference,
                    // capped at 14, and never lowers an upward speed the body already has. For
                    // example, a target 2 m higher gives 7.
                    if (diff.y > 1.2f)
                    {
                        // Vertical translation compensation if target is airborne / elevated
                        vY = Mathf.Max(vY, Mathf.Min(14f, diff.y * 3.5f));
                    }

                    characterMotor.velocity = new Vector3(planarDir.x * speed, vY, planarDir.z * speed);
                }
                else
                {
                    _lungeTarget = null; // reached 1m edge limit
                }
            }
            else
            {
                // Fallback short forward lunge based on aim vector with gradual taper
                float speed = Mathf.Lerp(12f, 4f, t);
                // Keeps the current vertical velocity and eases the forward speed from 12 down to
                // 4.
                characterMotor.velocity = new Vector3(_aimDir.x * speed, characterMotor.velocity.y, _aimDir.z * speed);
            }
        }

        // The impact happens once on every instance: sound and visuals play everywhere, and damage
        // only on the authority.
        if (!_hasSlammed && fixedAge >= _impactTime)
        {
            _hasSlammed = true;

            float aoeMult = _rage ? _rage.GetAoeMultiplier() : 1f;
            int pillarCount = IsMega ? 10 : 7;
            float length = (IsMega ? 4.8f : 4.2f) * aoeMult;
            float width = (IsMega ? 9.5f : 6.5f) * aoeMult;
            // Height follows only part of the area multiplier. For example, a mega slam with
            // aoeMult 1.5 scales height by Lerp(1, 1.5, 0.6) = 1.3, giving 14.95, while length and
            // width scale by the full 1.5.
            float height = (IsMega ? 11.5f : 8.5f) * Mathf.Lerp(1f, aoeMult, IsMega ? 0.6f : 0.5f);

            // Wave spawns a short step ahead of the body
            Vector3 waveOrigin = transform.position + _aimDir * (IsMega ? 5.2f : 4.2f);
            _sound?.Play(IsMega ? "sunder_1" : "heavy_slam_2", 0.85f, 26f, 0.94f, 1.06f);

            // These stay null off the authority or when no wave hitbox exists, and are passed as
            // null to the wave effect in those cases.
            System.Action<Vector3, Vector3>? waveFrame = null;
            System.Action? waveDone = null;

            if (isAuthority)
            {
                bool isCrit = RollCrit();
                // The ring blast and the wave share this damage, crit roll and force.
                float waveDamage = damageStat * (IsMega ? 30.0f : 10.0f);
                float waveForce = IsMega ? 3600f : 2200f;
                Vector3 upForce = Vector3.up * (IsMega ? 1300f : 750f);
                // Both the ring result and the wave closure capture this flag, so the
                // landed-attack rage is granted at most once per slam.
                bool grantedRage = false;

                // Hitbox swept forward across the arc by the VFX wave
                OverlapAttack? waveAttack = null;
                HitBoxGroup? waveGroup = FindHitBoxGroup("WaveHitBox");
                if (waveGroup && waveGroup.hitBoxes.Length > 0)
                {
                    // The hitbox sits under the model, so its scale is divided by the model scale.
                    Transform waveBoxT = waveGroup.hitBoxes[0].transform;
                    Transform? modelTr = GetModelTransform();
                    // Falls back to ModelScale when the model is missing or its scale is near zero.
                    float modelScaleX = modelTr && modelTr.localScale.x > 0.01f ? modelTr.localScale.x : ElronixSurvivor.ModelScale;
                    int myGen = ++_waveGen;
                    // Z gets 25 percent extra length. Dividing by the model's x scale assumes
                    // uniform scale; for example, width 6.5 under a model scale of 2 becomes 3.25
                    // locally.
                    Vector3 waveLocalScale = new Vector3(width, height, length * 1.25f) / modelScaleX;
                    waveBoxT.localScale = waveLocalScale;

                    waveAttack = new OverlapAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = waveDamage,
                        isCrit = isCrit,
                        procCoefficient = 1f,
                        hitBoxGroup = waveGroup,
                        pushAwayForce = waveForce,
                        forceVector = upForce,
                        damageType = DamageType.Stun1s,
                        attackerFiltering = AttackerFiltering.NeverHitSelf
                    };
                    Quaternion boxRot = Quaternion.LookRotation(_aimDir, Vector3.up);

                    // Each wave frame moves the shared box to the ground point given as the first
                    // argument and ignores the second. It re-applies rotation and scale because
                    // another slam may have changed the box. The same OverlapAttack is reused
                    // every frame, keeping its own ignore list.
                    waveFrame = (groundPos, _) =>
                    {
                        if (!waveBoxT || !gameObject || !characterBody) return;
                        // Lifts the box center to 42 percent of its height above the ground point.
                        waveBoxT.position = groundPos + Vector3.up * (height * 0.42f);
                        waveBoxT.rotation = boxRot;
                        waveBoxT.localScale = waveLocalScale;
                        List<HurtBox> results = new List<HurtBox>();
                        if (waveAttack.Fire(results) && results.Count > 0)
                        {
                            if (!grantedRage) { grantedRage = true; _rage?.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack); }
                            _rage?.NotifyEnemyHitsForBarrierAuthority(results.Count);
                        }
                    };
                    waveDone = () =>
                    {
                        // Restores the box's default local pose only if no newer slam has claimed
                        // it since this wave started.
                        if (waveBoxT && myGen == _waveGen)
                        {
                            waveBoxT.localPosition = new Vector3(0f, 1.5f, 1.5f);
                            waveBoxT.localRotation = Quaternion.identity;
                            waveBoxT.localScale = new Vector3(2f, 2f, 2f);
                        }
                    };
                }

                // Surround blast at the slam point. It fires before the wave, and every hurtbox it hits
                // is added to the wave's ignore list so each target takes damage from only one of the two.
                BlastAttack ringBlast = new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = transform.position + Vector3.up * 1.85f,
                    radius = 7.4f * aoeMult,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = waveDamage,
                    baseForce = waveForce,
                    bonusForce = upForce,
                    crit = isCrit,
                    procCoefficient = 1f,
                    damageType = DamageType.Stun1s,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                };
                BlastAttack.Result ringRes = ringBlast.Fire();
                if (waveAttack != null && ringRes.hitPoints != null)
                {
                    for (int i = 0; i < ringRes.hitPoints.Length; i++)
                    {
                        HurtBox? hb = ringRes.hitPoints[i].hurtBox;
                        if (hb && hb.healthComponent) waveAttack.addIgnoredHitList(hb.healthComponent);
                    }
                }
                // A ring hit sets grantedRage so wave frames skip the landed-attack rage, while
                // each hit still counts toward the barrier.
                if (ringRes.hitCount > 0)
                {
                    grantedRage = true;
                    _rage?.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack);
                    _rage?.NotifyEnemyHitsForBarrierAuthority(ringRes.hitCount);
                }
            }

            // Spawned on every instance; damage is tied only to the callbacks built on the
            // authority.
            ElronixVFX.SpawnSpecialSlamAndWave(waveOrigin, _aimDir, width, height, length, pillarCount, IsMega, aoeMult, waveFrame, waveDone);
        }

        // Only the authority ends the state; other instances follow the network state change.
        if (isAuthority && fixedAge >= _duration)
        {
            outer.SetNextStateToMain();
        }
    }

    public override void OnExit()
    {
        // Also runs when the state is interrupted, so the pillar trail never stays on.
        _anim?.SetPillarTrail(false, 1f);
        base.OnExit();
    }

    /// <summary>
    /// Only death-level interrupts can end the slam early.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
