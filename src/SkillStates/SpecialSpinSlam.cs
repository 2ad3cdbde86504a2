/*
 * Acts as the special skill's entry state: a short hold chooses between a regular slam and a spin
 * that finishes in a mega slam. The file also holds static target helpers that SpecialSlamState
 * uses. If the authority sees the key released within 0.22 s, it switches to a regular
 * SpecialSlamState; otherwise the spin starts. During the spin, two dashes begin at 10 and 56
 * percent of the spin time and chase a gap-close target or follow the input, and two blast ticks
 * fire at 25 and 72 percent. When the spin time runs out, the authority moves to a mega
 * SpecialSlamState.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;

namespace DordaRio.SkillStates;

public sealed class SpecialSpinSlam : BaseSkillState
{
    /// <summary>
    /// Base spin blast radius, multiplied by the rage area multiplier for each tick.
    /// </summary>
    public const float SpinHitRadius = 7.4f;

    /// <summary>
    /// Measured in unscaled fixedAge seconds, so attack speed does not change how long the key must
    /// be held.
    /// </summary>
    private const float HoldThreshold = 0.22f;

    /// <summary>
    /// Once true, the hold check never runs again.
    /// </summary>
    private bool _decided;
    private bool _spinning;
    private float _spinElapsed;
    private float _spinTotalDuration;
    /// <summary>
    /// Counts blast ticks already fired, from 0 to 2, so each tick fires once.
    /// </summary>
    private int _spinsFired;
    private bool _spin1DashStarted;
    private bool _spin2DashStarted;
    /// <summary>
    /// Counts down from _spinDashDuration; a value above zero means a dash is active.
    /// </summary>
    private float _spinDashTimer;
    private float _spinDashDuration;
    private Vector3 _spinDashDir;
    private HurtBox? _spinLungeTarget;
    private ElronixRageController? _rage;
    private ElronixSoundPlayer? _sound;
    private ElronixAnimator? _anim;

    // Horizontal edge distance considering capsule radius (projection XZ)
    internal static float GetHorizontalEdgeDistance(Vector3 selfPos, HurtBox target)
    {
        // A missing target reads as 0, which callers treat as already in reach.
        if (!target) return 0f;
        // The collider's closest point measures to the target's surface rather than its center;
        // without a collider the center is used.
        Vector3 edgePos = target.collider ? target.collider.ClosestPoint(selfPos) : target.transform.position;
        float dist = Vector2.Distance(new Vector2(selfPos.x, selfPos.z), new Vector2(edgePos.x, edgePos.z));
        // The body's capsule radius (1.2) is subtracted from the flat distance and the result is
        // clamped at 0. For example, 3.0 away gives 1.8, and anything within 1.2 gives 0.
        return Mathf.Max(0f, dist - ElronixSurvivor.CapsuleRadius);
    }

    // Shared gap-closer target picker used by both SpecialSpinSlam and SpecialSlamState.
    internal static HurtBox? FindGapCloseTarget(CharacterBody? body, TeamIndex team, Ray aim, float maxAngle = 45f, BullseyeSearch.SortMode sortMode = BullseyeSearch.SortMode.Angle)
    {
        // Searches up to 24 m inside the given cone, with line of sight and one hurtbox per
        // entity, then removes the caster from the results.
        BullseyeSearch bullseyeSearch = new()
        {
            teamMaskFilter = TeamMask.GetEnemyTeams(team),
            searchOrigin = aim.origin,
            searchDirection = aim.direction,
            maxDistanceFilter = 24f,
            maxAngleFilter = maxAngle,
            sortMode = sortMode,
            filterByLoS = true,
            filterByDistinctEntity = true
        };
        bullseyeSearch.RefreshCandidates();
        if (body) bullseyeSearch.FilterOutGameObject(body.gameObject);
        Vector3 selfPos = body ? body.transform.position : aim.origin;
        foreach (HurtBox target in bullseyeSearch.GetResults())
        {
            if (!target || !target.healthComponent || !target.healthComponent.alive) continue;
            // Targets already within 1 m are skipped rather than stopping the search, so the first
            // target in sort order that still needs closing is returned; null if there is none.
            if (GetHorizontalEdgeDistance(selfPos, target) > 1f) return target;
        }
        return null;
    }

    // Capsule-radius-aware proximity check: true if any cone-filtered target's horizontal edge distance is within maxEdgeDist.
    internal static bool HasCloseEnemyInCone(CharacterBody? body, TeamIndex team, Ray aim, float maxAngle = 60f, float maxEdgeDist = 1f)
    {
        // Uses a shorter 10 m range sorted by distance and returns true on the first live target
        // whose edge lies within maxEdgeDist.
        BullseyeSearch bullseyeSearch = new()
        {
            teamMaskFilter = TeamMask.GetEnemyTeams(team),
            searchOrigin = aim.origin,
            searchDirection = aim.direction,
            maxDistanceFilter = 10f,
            maxAngleFilter = maxAngle,
            sortMode = BullseyeSearch.SortMode.Distance,
            filterByLoS = true,
            filterByDistinctEntity = true
        };
        bullseyeSearch.RefreshCandidates();
        if (body) bullseyeSearch.FilterOutGameObject(body.gameObject);
        Vector3 selfPos = body ? body.transform.position : aim.origin;
        foreach (HurtBox target in bullseyeSearch.GetResults())
        {
            if (!target || !target.healthComponent || !target.healthComponent.alive) continue;
            if (GetHorizontalEdgeDistance(selfPos, target) > maxEdgeDist) continue;
            return true;
        }
        return false;
    }

    public override void OnEnter()
    {
        base.OnEnter();

        _rage = characterBody.GetComponent<ElronixRageController>();
        Transform? modelT = GetModelTransform();
        if (modelT)
        {
            _anim = modelT.GetComponent<ElronixAnimator>();
            _sound = modelT.GetComponent<ElronixSoundPlayer>();
        }

        // Attack speed is floored at 0.25. For example, at attack speed 2 the spin lasts 0.625 s.
        _spinTotalDuration = 1.25f / Mathf.Max(0.25f, attackSpeedStat);
    }

    private void BeginSpin()
    {
        _spinning = true;
        _spinElapsed = 0f;

        float aoeMult = _rage ? _rage.GetAoeMultiplier() : 1f;

        // Speed the spin clip so the whole rotation plays across the move.
        float spinClipDuration = ElronixAssetPack.PoseClips["spin"].Duration;
        // Plays the spin clip at clip length over spin length, so it finishes as the spin ends.
        SyncElronixAnimMsg.PlaySynced(characterBody, _anim, "spin", 0.08f, spinClipDuration / _spinTotalDuration);
        _anim?.SetPillarTrail(true, aoeMult);
        _sound?.Play("spin_1", 0.85f, 26f, 0.94f, 1.06f);
    }

    private void TriggerSpinDash(float dashDur)
    {
        // The dash length is floored at 0.05 s, and the timer starts full.
        _spinDashDuration = Mathf.Max(0.05f, dashDur);
        _spinDashTimer = _spinDashDuration;
        Ray aimR = GetAimRay();

        // The target is picked again for each dash, so the second dash can chase a different
        // enemy.
        _spinLungeTarget = FindGapCloseTarget(characterBody, GetTeam(), aimR, 45f, BullseyeSearch.SortMode.Angle);

        Vector3 mv = inputBank ? inputBank.moveVector : Vector3.zero;
        // Move input wins once its length passes about 0.22 (squared 0.05); otherwise flattened
        // aim is used, then body forward if aim is vertical.
        Vector3 dir = mv.sqrMagnitude > 0.05f ? mv.normalized : new Vector3(aimR.direction.x, 0f, aimR.direction.z).normalized;
        if (dir.sqrMagnitude < 0.0001f) dir = transform.forward;
        _spinDashDir = dir.normalized;
    }

    private void FireSpinTick(int spinNum)
    {
        float aoeMult = _rage ? _rage.GetAoeMultiplier() : 1f;
        float spinRadius = SpinHitRadius * aoeMult;
        // The first and second ticks use different swing sounds.
        _sound?.Play(spinNum == 1 ? "spin_2" : "swing_2", 0.85f, 26f, 0.94f, 1.06f);

        // Spin arc plays on every instance — cosmetic only
        ElronixVFX.SpawnSpinVortex(transform.position, spinRadius, aoeMult);

        // Sound and vortex play everywhere; only the authority deals damage and grants rage.
        if (!isAuthority) return;

        BlastAttack ba = new()
        {
            attacker = gameObject,
            inflictor = gameObject,
            teamIndex = GetTeam(),
            position = transform.position + Vector3.up * 1.85f,
            radius = spinRadius,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = damageStat * 3.5f,
            baseForce = 1100f,
            crit = RollCrit(),
            procCoefficient = 1f,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        };
        BlastAttack.Result res = ba.Fire();

        if (res.hitCount > 0)
        {
            _sound?.Play("impact_2", 0.85f, 26f, 0.94f, 1.06f);
            // Anchor the impact flash on the first hit point, else its hurtbox, else the blast origin.
            Vector3 impactPoint = transform.position + Vector3.up * 1.85f;
            if (res.hitPoints != null && res.hitPoints.Length > 0)
            {
                BlastAttack.HitPoint hp = res.hitPoints[0];
                if (hp.hitPosition != Vector3.zero) impactPoint = hp.hitPosition;
                else if (hp.hurtBox) impactPoint = hp.hurtBox.transform.position;
            }
            ElronixVFX.SpawnImpactBurst(impactPoint, 1.8f * aoeMult);
            _rage?.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack);
            _rage?.NotifyEnemyHitsForBarrierAuthority(res.hitCount);
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (!_decided)
        {
            // Non-authority instances treat the key as held, so they never take the release branch
            // and start the spin only on the time threshold.
            bool keyHeld = isAuthority ? IsKeyDownAuthority() : true;
            if (isAuthority && !keyHeld)
            {
                _decided = true;
                outer.SetNextState(new SpecialSlamState { IsMega = false });
                return;
            }
            // Reaching the threshold while still held starts the spin; the return delays spin
            // movement until the next tick.
            if (fixedAge >= HoldThreshold)
            {
                _decided = true;
                BeginSpin();
            }
            return;
        }

        // ── During spin ──────────────────────────────────────────────────────
        if (_spinning)
        {
            // Spin time starts at zero when the spin begins, so the hold time does not count
            // toward its thresholds.
            _spinElapsed += Time.fixedDeltaTime;

            // Dual dash triggers
            if (!_spin1DashStarted && _spinElapsed >= _spinTotalDuration * 0.10f)
            {
                _spin1DashStarted = true;
                // Each dash lasts 20 percent of the spin, at least 0.14 s. At attack speed 1 the
                // spin lasts 1.25 s, and the dashes start at 0.125 and 0.7 and each last 0.25 s.
                // The else-if keeps both from starting on the same tick.
                TriggerSpinDash(Mathf.Max(0.14f, _spinTotalDuration * 0.20f));
            }
            else if (!_spin2DashStarted && _spinElapsed >= _spinTotalDuration * 0.56f)
            {
                _spin2DashStarted = true;
                TriggerSpinDash(Mathf.Max(0.14f, _spinTotalDuration * 0.20f));
            }

            // Movement and gap closer
            if (isAuthority && characterMotor && inputBank)
            {
                if (_spinDashTimer > 0)
                {
                    // fraction rises from 0 to 1 over the dash and is taken before the timer is
                    // reduced.
                    float fraction = 1.0f - Mathf.Clamp01(_spinDashTimer / Mathf.Max(0.01f, _spinDashDuration));
                    _spinDashTimer -= Time.fixedDeltaTime;

                    if (_spinLungeTarget && _spinLungeTarget.healthComponent && _spinLungeTarget.healthComponent.alive)
                    {
                        // Capsule radius edge compensation for gap-closers
                        float edgeDist = GetHorizontalEdgeDistance(transform.position, _spinLungeTarget);

                        if (edgeDist > 1.0f)
                        {
                            Vector3 diff = _spinLungeTarget.transform.position - transform.position;
                            Vector3 dir = new(diff.x, 0f, diff.z);
                            dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : _spinDashDir;

                            // Eases from 34 to 14, capped as in the slam lunge so it stops near 1
                            // m from the target's edge.
                            float speed = Mathf.Min(Mathf.Lerp(34f, 14f, fraction), (edgeDist - 1f) / Mathf.Max(Time.fixedDeltaTime * 2f, 0.04f));

                            float vY = characterMotor.velocity.y;
                            if (diff.y > 1.2f)
                            {
                                vY = Mathf.Max(vY, Mathf.Min(14f, diff.y * 3.5f));
                            }

                            characterMotor.velocity = new Vector3(dir.x * speed, vY, dir.z * speed);
                        }
                        else
                        {
                            // Target reached: the dash ends early, and this tick already uses
                            // normal spin steering.
                            _spinLungeTarget = null;
                            _spinDashTimer = 0f;
                            Vector3 mv = inputBank.moveVector;
                            float steer = moveSpeedStat * 1.25f;
                            characterMotor.velocity = new Vector3(mv.x * steer, characterMotor.velocity.y, mv.z * steer);
                        }
                    }
                    else
                    {
                        // Without a target, speed starts at 30 and eases to 14 as the timer runs
                        // down. The direction bends 35 percent toward the move input when there is
                        // input.
                        float speed = Mathf.Lerp(14f, 30f, Mathf.Clamp01(_spinDashTimer / Mathf.Max(0.01f, _spinDashDuration)));
                        Vector3 mv = inputBank.moveVector;
                        Vector3 dir = mv.sqrMagnitude > 0.05f ? Vector3.Slerp(_spinDashDir, mv.normalized, 0.35f) : _spinDashDir;
                        characterMotor.velocity = new Vector3(dir.x * speed, characterMotor.velocity.y, dir.z * speed);
                    }
                }
                else
                {
                    Vector3 mv = inputBank.moveVector;
                    // Outside dashes the spin moves at 1.25 times move speed along the input,
                    // keeping vertical velocity.
                    float steer = moveSpeedStat * 1.25f;
                    characterMotor.velocity = new Vector3(mv.x * steer, characterMotor.velocity.y, mv.z * steer);
                }
            }

            // Fire ticks at fixed points in the spin
            if (_spinsFired == 0 && _spinElapsed >= _spinTotalDuration * 0.25f)
            {
                // Ticks run on every instance, so effects play everywhere; FireSpinTick limits
                // damage to the authority.
                _spinsFired = 1;
                FireSpinTick(1);
            }
            else if (_spinsFired == 1 && _spinElapsed >= _spinTotalDuration * 0.72f)
            {
                _spinsFired = 2;
                FireSpinTick(2);
            }

            if (isAuthority && _spinElapsed >= _spinTotalDuration)
            {
                // When the spin ends, the authority chains straight into the mega slam.
                outer.SetNextState(new SpecialSlamState { IsMega = true });
            }
        }
    }

    public override void OnExit()
    {
        _anim?.SetPillarTrail(false, 1f);
        base.OnExit();
    }

    /// <summary>
    /// Only death-level interrupts can end the spin or the hold.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
