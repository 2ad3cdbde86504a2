using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;
using UnityEngine;
using UnityEngine.Networking;

namespace DordaRio.SkillStates
{
    /// <summary>
    /// Hold to charge the boulder; release commits into the throw.
    /// Tapping still throws a rock. Charge raises speed, damage and force.
    /// </summary>
    public sealed class SecondaryBoulder : BaseSkillState
    {
        // Hold length to full charge (2 s at base attack speed).
        private float _maxChargeDuration;
        private float _chargeElapsed;
        private float _charge;
        private bool _playedMaxCue;

        // Charge-phase animator — also used in OnExit to ensure
        // the character returns to locomotion when interrupted mid-wind-up.
        private ElronixAnimator _anim;

        // Sound player stored so the charge phase can play its SFX cues.
        private ElronixSoundPlayer _sound;

        private ElronixRageController _rage;
        private ElronixBoulderHandCharge _handCharge;
        private CrosshairUtils.OverrideRequest _crosshairOverride;
        private bool _transitionedToThrow;

        public override void OnEnter()
        {
            base.OnEnter();
            // Full charge takes 2 s at attack speed 1 and 1 s at attack speed 2. The floor caps it
            // at 8 s.
            _maxChargeDuration = 2.0f / Mathf.Max(0.25f, attackSpeedStat);
            _rage = characterBody ? characterBody.GetComponent<ElronixRageController>() : null;
            // OnExit always resets this to not charging, whether the state ends in a throw or an
            // interruption.
            _rage?.SetBoulderCharge(true, 0f);
            if (characterBody)
            {
                characterBody.isSprinting = false;
                characterBody.RecalculateStats();
            }

            var ray = GetAimRay();
            StartAimMode(ray, 1f, false);

            var modelT = GetModelTransform();
            if (modelT)
            {
                _anim = modelT.GetComponent<ElronixAnimator>();
                _sound = modelT.GetComponent<ElronixSoundPlayer>();

                // Play the baked charge clip. Rate-scale to the charge duration
                // so the clip's wind-up completes exactly when the player is max-charged.
                float chargeClip = ElronixAssetPack.PoseClips["boulder_charge"].Duration;
                SyncElronixAnimMsg.PlaySynced(characterBody, _anim, "boulder_charge", transition: 0.08f,
                    playbackRate: chargeClip / Mathf.Max(0.15f, _maxChargeDuration));

                // Wind-up grunt — fires once at charge start so the player
                // hears that the move started. Max-charge cue fires
                // in FixedUpdate when _charge first reaches 1.0.
                _sound?.Play("grunt_1", volume: 0.85f, maxDistance: 26f, pitchMin: 0.94f, pitchMax: 1.06f);
            }

            // Override the crosshair with the boulder-charge reticle while charging.
            if (characterBody && ElronixVFX.BoulderChargeCrosshairPrefab)
            {
                _crosshairOverride = CrosshairUtils.RequestOverrideForBody(
                    characterBody, ElronixVFX.BoulderChargeCrosshairPrefab,
                    CrosshairUtils.OverridePriority.Skill);
            }

            _handCharge = ElronixVFX.CreateBoulderHandCharge(FindModelChild("HandL"));
            _handCharge?.UpdateCharge(0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            _chargeElapsed += Time.fixedDeltaTime;
            // Charge is 0 to 1; for example, 0.5 s into a 2 s charge gives 0.25.
            _charge = Mathf.Clamp01(_chargeElapsed / Mathf.Max(0.05f, _maxChargeDuration));

            // Keep aim mode live while charging.
            StartAimMode(GetAimRay(), 0.5f, false);
            if (characterBody)
            {
                // Sprinting is cleared every tick, not only on entry, so holding sprint cannot
                // resume it mid-charge.
                characterBody.isSprinting = false;
                // Spread bloom shrinks from 1 to 0 as the charge fills.
                characterBody.SetSpreadBloom(1f - _charge, false);
            }
            _rage?.SetBoulderCharge(true, _charge);
            _handCharge?.UpdateCharge(_charge);

            // Max-charge cue — fires ONCE when _charge first hits 1.0. The player
            // hears a distinct second grunt so they know the full release power is available.
            if (!_playedMaxCue && _charge >= 1f)
            {
                _playedMaxCue = true;
                _sound?.Play("grunt_2", volume: 0.85f, maxDistance: 26f,
                              pitchMin: 0.94f, pitchMax: 1.06f);
            }

            // Release commits into the throw — even on a tap, so every secondary press is a real throw.
            if (isAuthority && !IsKeyDownAuthority())
            {
                // Marks the hand-off so OnExit leaves the animation to the throw state instead of
                // returning to locomotion.
                _transitionedToThrow = true;
                outer.SetNextState(new SecondaryBoulderThrow { Charge = _charge });
            }
        }

        public override void OnExit()
        {
            _crosshairOverride?.Dispose();
            // Cleared after disposal so the override is never disposed twice.
            _crosshairOverride = null;
            _rage?.SetBoulderCharge(false, 0f);
            if (characterBody)
            {
                characterBody.SetSpreadBloom(0f, false);
                characterBody.RecalculateStats();
            }
            if (_handCharge)
            {
                // The hand charge effect is destroyed on every exit, so it never outlives the
                // charge.
                UnityEngine.Object.Destroy(_handCharge.gameObject);
                _handCharge = null;
            }
            // If we exit WITHOUT transitioning to SecondaryBoulderThrow (e.g. interrupted
            // by stun or another ability), return to locomotion so Elronix doesn't freeze
            // in the wind-up pose indefinitely.
            if (!_transitionedToThrow)
                _anim?.EndActionToLocomotion();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>
    /// Throw phase — commits the charge into the actual projectile fire + audio
    /// at a fixed wind-up. Kept short so the throw feels responsive even after
    /// a long charge.
    /// </summary>
    public sealed class SecondaryBoulderThrow : BaseSkillState
    {
        public float Charge;

        private float _duration;
        private float _fireTime;
        private bool  _hasFired;
        private ElronixSoundPlayer _sound;

        public override void OnEnter()
        {
            base.OnEnter();
            // Charge is a public field, so it is clamped before use in the lerps below.
            Charge = Mathf.Clamp01(Charge);
            // At attack speed 1 the throw lasts 0.52 s and fires at 0.229 s.
            _duration = 0.52f / Mathf.Max(0.25f, attackSpeedStat);
            _fireTime = _duration * 0.44f;

            var ray = GetAimRay();
            StartAimMode(ray, _duration + 0.25f, false);

            var throwModelT = GetModelTransform();
            if (throwModelT)
            {
                var anim = throwModelT.GetComponent<ElronixAnimator>();
                _sound = throwModelT.GetComponent<ElronixSoundPlayer>();

                // Baked throw clip, scaled to the throw duration.
                float throwClip = ElronixAssetPack.PoseClips["boulder_throw"].Duration;
                SyncElronixAnimMsg.PlaySynced(characterBody, anim, "boulder_throw", transition: 0.06f,
                    playbackRate: throwClip / _duration);

                // Throw whoosh — only played at commit time, so even short
                // taps cue a swing.
                _sound?.PlayRandom(new[] { "throw_1", "throw_2" },
                    volume: 0.85f, maxDistance: 26f, pitchMin: 0.94f, pitchMax: 1.06f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!_hasFired && fixedAge >= _fireTime)
            {
                // Set on every peer, but only the authority spawns the projectile.
                _hasFired = true;
                if (isAuthority && ElronixVFX.BoulderProjectilePrefab)
                {
                    var ray = GetAimRay();
                    var leftHand = FindModelChild("HandL");
                    // Spawns ahead of the left hand; if that child is missing, spawns in front of
                    // and above the aim origin.
                    Vector3 spawnPos = leftHand
                        ? leftHand.position + ray.direction * 1.8f
                        : ray.origin + ray.direction * 3.2f + Vector3.up * 1.2f;

                    // Upward lift on the throw; less charge → more lift.
                    float lift = Mathf.Lerp(0.22f, 0.13f, Charge);
                    Vector3 inAir = ray.direction + Vector3.up * lift;
                    Vector3 initialDir = inAir.normalized;

                    // At charge 0.5: speed 72.5, damage 7x, force 2900.
                    float baseRockSpeed     = Mathf.Lerp(40f, 105f, Charge);
                    float baseRockDmgCoef   = Mathf.Lerp(6f,  8f,  Charge);
                    float baseRockForce     = Mathf.Lerp(2200f, 3600f, Charge);

                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = ElronixVFX.BoulderProjectilePrefab,
                        position         = spawnPos,
                        rotation         = Util.QuaternionSafeLookRotation(initialDir),
                        owner            = gameObject,
                        damage           = damageStat * baseRockDmgCoef,
                        force            = baseRockForce,
                        crit             = RollCrit(),
                        damageColorIndex = DamageColorIndex.Default,
                        useSpeedOverride = true,
                        speedOverride    = baseRockSpeed,
                    });
                }
            }

            if (isAuthority && fixedAge >= _duration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Charge is sent with the state so every peer runs the throw at the same charge. It is
        /// clamped again on read.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(Charge);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            Charge = Mathf.Clamp01(reader.ReadSingle());
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    /// <summary>
    /// Roar — short cast that pulses a damaging bubble and weakens the enemies it hits.
    /// Radius scales with the AoE multiplier.
    /// </summary>
    public sealed class SecondaryRoar : BaseSkillState
    {
        private float _duration;
        private float _roarTime;
        private bool  _hasRoared;
        private ElronixRageController _rage;
        private ElronixSoundPlayer _sound;

        public override void OnEnter()
        {
            base.OnEnter();
            _rage = characterBody.GetComponent<ElronixRageController>();
            // At attack speed 1 the cast lasts 0.78 s and roars at 0.328 s.
            _duration = 0.78f / Mathf.Max(0.25f, attackSpeedStat);
            _roarTime = _duration * 0.42f;

            var ray = GetAimRay();
            StartAimMode(ray, _duration, false);

            var roarModelT = GetModelTransform();
            if (roarModelT)
            {
                var anim = roarModelT.GetComponent<ElronixAnimator>();
                _sound = roarModelT.GetComponent<ElronixSoundPlayer>();

                // Play baked roar clip, rate-scaled to the cast duration.
                float roarClip = ElronixAssetPack.PoseClips["roar"].Duration;
                SyncElronixAnimMsg.PlaySynced(characterBody, anim, "roar", transition: 0.08f,
                    playbackRate: roarClip / _duration);

                // Charge-up grunt at cast start so the player hears the
                // wind-up before the main roar fires.
                _sound?.Play("grunt_2", volume: 0.75f, maxDistance: 32f,
                              pitchMin: 0.94f, pitchMax: 1.06f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!_hasRoared && fixedAge >= _roarTime)
            {
                _hasRoared = true;
                float aoe = _rage ? _rage.GetAoeMultiplier() : 1f;
                // Radius is 14 at aoe 1 and 21 at aoe 1.5. The bubble VFX and the blast use the
                // same radius.
                float roarRadius = 14f * aoe;

                // Roar audio and bubble VFX play on every peer.
                _sound?.PlayRandom(new[] { "roar_1", "roar_2" },
                    volume: 1.0f, maxDistance: 55f, pitchMin: 0.94f, pitchMax: 1.06f);

                ElronixVFX.SpawnRoarBubble(transform.position, roarRadius, aoe);

                // Damage is authoritative.
                if (isAuthority)
                {
                    // Credited on every roar, before the blast fires, so a roar that hits nothing
                    // still counts.
                    _rage?.NotifyLandedAttackAuthority(10f);

                    var roarBlast = new BlastAttack
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        position = transform.position + Vector3.up * 1.2f,
                        radius = roarRadius,
                        falloffModel = BlastAttack.FalloffModel.None,
                        baseDamage = damageStat * 5.0f,
                        baseForce = 1800f,
                        bonusForce = Vector3.up * 450f,
                        crit = RollCrit(),
                        damageType = DamageType.Nullify,
                        procCoefficient = 1f,
                        attackerFiltering = AttackerFiltering.NeverHitSelf
                    };
                    var res = roarBlast.Fire();
                    // Weak is applied by the server; a client's ApplyBuff asks the server for it.
                    // Hit points with no body are skipped.
                    if (res.hitPoints != null)
                    {
                        // Each hit point adds an 8 s Weak buff to its body.
                        foreach (var hit in res.hitPoints)
                        {
                            var body = hit.hurtBox && hit.hurtBox.healthComponent
                                ? hit.hurtBox.healthComponent.body
                                : null;
                            if (body)
                                body.ApplyBuff(RoR2Content.Buffs.Weak.buffIndex, 1, 8f);
                        }
                    }
                    // The barrier credit only happens when the blast hits something.
                    if (res.hitCount > 0)
                        _rage?.NotifyEnemyHitsForBarrierAuthority(res.hitCount);
                }
            }

            if (isAuthority && fixedAge >= _duration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
