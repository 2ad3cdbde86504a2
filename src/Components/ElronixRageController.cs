/*
 * Keeps a per-body rage meter on the server and shows it to every peer through buff counts. Landed
 * attacks add rage, and clients with authority forward that to the server by message. Landing
 * attacks or taking damage resets a grace timer, after which rage decays. SyncBuffsServer copies
 * the float into the stack, max and capped buffs. The stat hook reads those buffs to change attack
 * speed, damage and movement, and every peer watches the max buff to toggle particles, an overlay,
 * a roar and model scaling.
 */
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using DordaRio.Content;

namespace DordaRio.Components
{
    /// <summary>
    /// Rage: a grace timer gates the -5/s decay; Rage buff count is synced to clients.
    /// </summary>
    public sealed class ElronixRageController : MonoBehaviour
    {
        /// <summary>
        /// Rage at which the max-rage state starts; the meter's ceiling can rise above it with
        /// attack speed.
        /// </summary>
        public const int BaseMaxRage = 30;
        public const float RagePerLandedAttack = 5f;
        public const float GraceDuration = 4f;
        public const float DecayPerSecond = 5f;

        /// <summary>
        /// Every reader checks these for null, and both the properties and the stat hook fall back
        /// to no rage when they are absent.
        /// </summary>
        public static BuffDef RageStackBuff;
        public static BuffDef MaxRageBuff;
        public static BuffDef RageCappedBuff;

        private CharacterBody _body;
        private HealthComponent _health;
        private ElronixSoundPlayer _sound;
        private static Material _eliteRedSheenMat;
        private static Material _emberMat;
        private static Material _smokeMat;

        /// <summary>
        /// Authoritative rage, changed only on the server; clients read the rounded buff count
        /// through Rage instead.
        /// </summary>
        private float _rageFloat;
        /// <summary>
        /// Seconds left before decay resumes; landed attacks and damage taken reset it to
        /// GraceDuration.
        /// </summary>
        private float _graceTimer;
        /// <summary>
        /// Last max-rage state seen on this peer, so visuals and the roar fire only when it
        /// changes.
        /// </summary>
        private bool _wasMaxRage;
        private GameObject _rageParticlesRoot;
        private ParticleSystem _emberPs;
        private ParticleSystem _smokePs;
        private CharacterModel _characterModel;
        private TemporaryOverlayInstance _berserkOverlay;
        /// <summary>
        /// Eased model scale factor that moves toward 1.3 in max rage and toward 1 otherwise.
        /// </summary>
        private float _currentScaleMult = 1.0f;

        public int Rage => _body && RageStackBuff ? _body.GetBuffCount(RageStackBuff) : 0;

        public bool IsMaxRage => _body && MaxRageBuff && _body.HasBuff(MaxRageBuff);

        public bool IsRageCapped => _body && RageCappedBuff && _body.HasBuff(RageCappedBuff);
        
        public bool IsChargingBoulder { get; private set; }
        public float BoulderChargeFraction { get; private set; }

        public bool IsPostDashGliding { get; set; }

        /// <summary>
        /// Fraction is clamped to 0..1 and forced to 0 when not charging. The stat hook reads
        /// IsChargingBoulder to slow movement.
        /// </summary>
        public void SetBoulderCharge(bool active, float fraction)
        {
            IsChargingBoulder = active;
            BoulderChargeFraction = active ? Mathf.Clamp01(fraction) : 0f;
        }

        public float GetExternalAttackSpeed()
        {
            if (!_body) return 1f;
            // Removes the 0.15 × base attack speed that OnGetStatCoefficients adds while the
            // capped buff is absent, so the ceiling depends only on other sources. The result
            // never goes below 1.
            float mult = _body.attackSpeed;
            if (RageCappedBuff && !_body.HasBuff(RageCappedBuff))
            {
                mult -= 0.15f * _body.baseAttackSpeed;
            }
            return Mathf.Max(1f, mult);
        }

        /// <summary>
        /// Each full 1/15 of extra attack speed adds one rage: an external speed of 1.3 gives 30 +
        /// floor(4.5) = 34.
        /// </summary>
        public int CurrentMaxRage => BaseMaxRage + Mathf.FloorToInt(15f * Mathf.Max(0f, GetExternalAttackSpeed() - 1f));

        public float GetAoeMultiplier()
        {
            float maxHp = _body ? Mathf.Max(1f, _body.maxHealth) : 160f;
            // Scales with the square root of max health over 160: 640 health gives 2, health at or
            // below 160 gives 1, and the result is capped at 3.
            return Mathf.Clamp(Mathf.Sqrt(maxHp / 160f), 1f, 3f);
        }

        public static void InitStatic()
        {
            // Each load blocks until complete. Because of the += subscription, every call adds
            // another stat hook handler.
            _eliteRedSheenMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/CritOnUse/matFullCrit.mat").WaitForCompletion();
            _emberMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matOmniHitspark1Generic.mat").WaitForCompletion();
            _smokeMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGenericSmoke.mat").WaitForCompletion();
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            NetworkingAPI.RegisterMessageType<SyncRageAttackMsg>();
            NetworkingAPI.RegisterMessageType<SyncHitBarrierMsg>();
            NetworkingAPI.RegisterMessageType<SyncElronixAnimMsg>();
        }

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _health = GetComponent<HealthComponent>();
            _sound = GetComponentInChildren<ElronixSoundPlayer>();
        }

        private void OnDestroy()
        {
            if (_berserkOverlay != null)
            {
                _berserkOverlay.RemoveFromCharacterModel();
                _berserkOverlay.Destroy();
                _berserkOverlay = null;
            }
        }

        private void OnEnable()
        {
            // The damage hook is static and shared, so each enabled controller adds its own
            // handler and filters for its own health component. OnDisable removes it.
            if (_health) On.RoR2.HealthComponent.TakeDamageProcess += HealthComponent_TakeDamageProcess;
        }

        private void OnDisable()
        {
            On.RoR2.HealthComponent.TakeDamageProcess -= HealthComponent_TakeDamageProcess;
        }

        private void HealthComponent_TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Original damage processing runs first. Only positive damage to this body, on the
            // server, refreshes the grace timer and so pauses decay.
            orig(self, damageInfo);
            if (NetworkServer.active && self == _health && damageInfo != null && damageInfo.damage > 0f)
            {
                _graceTimer = GraceDuration;
            }
        }

        public void NotifyLandedAttackAuthority(float amount = RagePerLandedAttack)
        {
            // The host applies the amount directly, a client with authority forwards it, and any
            // other peer does nothing.
            if (NetworkServer.active)
            {
                AddRageServer(amount);
            }
            else if (_body && _body.hasEffectiveAuthority)
            {
                new SyncRageAttackMsg(_body.netId, amount).Send(NetworkDestination.Server);
            }
        }

        public void NotifyEnemyHitsForBarrierAuthority(int enemyHitCount)
        {
            // Checked locally against the replicated buff so no message is sent outside max rage;
            // the server checks again on arrival.
            if (enemyHitCount <= 0 || !IsMaxRage) return;
            if (NetworkServer.active)
            {
                GrantBarrierServer(enemyHitCount);
            }
            else if (_body && _body.hasEffectiveAuthority)
            {
                new SyncHitBarrierMsg(_body.netId, enemyHitCount).Send(NetworkDestination.Server);
            }
        }

        public void AddRageServer(float amount)
        {
            if (!NetworkServer.active || !_body) return;
            // Landing an attack both refreshes the grace window and adds rage, clamped to
            // 0..CurrentMaxRage.
            _graceTimer = GraceDuration;
            _rageFloat = Mathf.Clamp(_rageFloat + amount, 0f, CurrentMaxRage);
            SyncBuffsServer();
        }

        public void GrantBarrierServer(int enemyHitCount)
        {
            if (!NetworkServer.active || !_health || !IsMaxRage || enemyHitCount <= 0) return;
            // Five percent of full health per enemy hit: 200 health and 3 hits give 30 barrier.
            _health.AddBarrier(_health.fullHealth * 0.05f * enemyHitCount);
        }

        private void SyncBuffsServer()
        {
            int maxCap = CurrentMaxRage;
            // The float is rounded into the stack count, so 33.6 becomes 34. Each buff is written
            // only when its current value differs.
            int integerRage = Mathf.Clamp(Mathf.RoundToInt(_rageFloat), 0, maxCap);
            if (_body.GetBuffCount(RageStackBuff) != integerRage) _body.SetBuffCount(RageStackBuff.buffIndex, integerRage);
            
            // Max depends on the fixed base of 30, while capped depends on the current ceiling;
            // with no extra attack speed, both turn on together at 30.
            bool shouldMax = integerRage >= BaseMaxRage;
            if (_body.HasBuff(MaxRageBuff) != shouldMax) _body.SetBuffCount(MaxRageBuff.buffIndex, shouldMax ? 1 : 0);
            
            bool shouldCap = integerRage >= maxCap;
            // While capped, the stat hook drops the 0.15 attack speed bonus, which
            // GetExternalAttackSpeed already accounts for.
            if (RageCappedBuff && _body.HasBuff(RageCappedBuff) != shouldCap) _body.SetBuffCount(RageCappedBuff.buffIndex, shouldCap ? 1 : 0);
        }

        private void FixedUpdate()
        {
            if (NetworkServer.active && _body)
            {
                int c = CurrentMaxRage;
                // The ceiling can shrink when attack speed drops, so excess rage is trimmed before
                // decay.
                if (_rageFloat > c) _rageFloat = c;

                // Decay waits for the grace timer: a full 30 rage with a fresh timer holds for 4
                // s, then drains at 5 per second over 6 s.
                if (_graceTimer > 0f) 
                    _graceTimer -= Time.fixedDeltaTime;
                else if (_rageFloat > 0f) 
                    _rageFloat = Mathf.Max(0f, _rageFloat - DecayPerSecond * Time.fixedDeltaTime);
                
                // Runs every server tick so decay and ceiling changes reach the buffs.
                SyncBuffsServer();
            }

            // Runs on every peer and reads the replicated buff, so each client shows the effects
            // locally.
            bool now = IsMaxRage;
            if (now != _wasMaxRage)
            {
                _wasMaxRage = now;
                SetMaxRageVisuals(now);
                if (now)
                {
                    _sound?.Play("berserk_roar", 1f, 50f, 0.94f, 1.06f);
                    ElronixVFX.SpawnBerserkEruption(transform.position, 4.5f * GetAoeMultiplier());
                }
            }
        }

        private void LateUpdate()
        {
            // Dilate model by 30% during max rage
            float targetScaleMult = IsMaxRage ? 1.3f : 1.0f;
            
            // At 1.6 per second, growing from 1 to 1.3 takes about 0.19 s.
            _currentScaleMult = Mathf.MoveTowards(_currentScaleMult, targetScaleMult, Time.deltaTime * 1.6f);

            if (_body && _body.modelLocator && _body.modelLocator.modelTransform)
            {
                // Overwrites the model scale every frame from the survivor's base scale, so any
                // other scale set on the model transform is replaced.
                _body.modelLocator.modelTransform.localScale = Vector3.one * (ElronixSurvivor.ModelScale * _currentScaleMult);
            }
        }

        private void EnsureRageParticles(Transform modelT)
        {
            // Built once per controller and parented to the model so it follows it. It starts
            // inactive and is shown only by SetMaxRageVisuals.
            if (_rageParticlesRoot || !modelT) return;
            _rageParticlesRoot = new GameObject("ElronixRageParticles");
            _rageParticlesRoot.transform.SetParent(modelT, false);
            _rageParticlesRoot.transform.localPosition = new Vector3(0f, 1.35f, 0f);

            var embGo = new GameObject("Embers");
            embGo.transform.SetParent(_rageParticlesRoot.transform, false);
            _emberPs = embGo.AddComponent<ParticleSystem>();
            var em = _emberPs.main;
            em.loop = true;
            em.playOnAwake = true;
            // World simulation leaves emitted particles behind as the body moves.
            em.simulationSpace = ParticleSystemSimulationSpace.World;
            em.startLifetime = new ParticleSystem.MinMaxCurve(0.7f, 1.3f);
            em.startSpeed = new ParticleSystem.MinMaxCurve(2.2f, 4.5f);
            em.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.28f);
            // A negative gravity modifier makes the embers rise.
            em.gravityModifier = -0.35f;
            em.maxParticles = 100;
            em.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.16f, 0.08f, 0.92f),
                new Color(1f, 0.5f, 0.14f, 0.85f));
            var eEm = _emberPs.emission;
            eEm.rateOverTime = 38f;
            var eSh = _emberPs.shape;
            eSh.shapeType = ParticleSystemShapeType.Sphere;
            eSh.radius = 1.15f;
            var col = _emberPs.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(new[] { new GradientColorKey(new Color(1f, 0.25f, 0.1f), 0f), new GradientColorKey(new Color(1f, 0.52f, 0.14f), 0.5f), new GradientColorKey(new Color(0.75f, 0.12f, 0.05f), 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.95f, 0.15f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
            var noise = _emberPs.noise;
            noise.enabled = true;
            noise.strength = 0.8f;
            noise.frequency = 1.4f;
            var renE = embGo.GetComponent<ParticleSystemRenderer>();
            renE.renderMode = ParticleSystemRenderMode.Billboard;
            if (_emberMat) renE.sharedMaterial = _emberMat;

            var smkGo = new GameObject("RageSmoke");
            smkGo.transform.SetParent(_rageParticlesRoot.transform, false);
            _smokePs = smkGo.AddComponent<ParticleSystem>();
            var smM = _smokePs.main;
            smM.loop = true;
            smM.playOnAwake = true;
            smM.simulationSpace = ParticleSystemSimulationSpace.World;
            smM.startLifetime = new ParticleSystem.MinMaxCurve(0.85f, 1.4f);
            smM.startSpeed = new ParticleSystem.MinMaxCurve(1f, 2.2f);
            smM.startSize = new ParticleSystem.MinMaxCurve(0.75f, 1.45f);
            smM.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            smM.gravityModifier = -0.15f;
            smM.maxParticles = 45;
            smM.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.45f, 0.08f, 0.06f, 0.3f),
                new Color(0.28f, 0.05f, 0.05f, 0.24f));
            var sme = _smokePs.emission;
            sme.rateOverTime = 14f;
            var ssh = _smokePs.shape;
            ssh.shapeType = ParticleSystemShapeType.Sphere;
            ssh.radius = 1f;
            var scol = _smokePs.colorOverLifetime;
            scol.enabled = true;
            var sg = new Gradient();
            sg.SetKeys(new[] { new GradientColorKey(new Color(0.55f, 0.1f, 0.08f), 0f), new GradientColorKey(new Color(0.22f, 0.05f, 0.05f), 1f) }, new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.32f, 0.25f), new GradientAlphaKey(0f, 1f) });
            scol.color = sg;
            var ssz = _smokePs.sizeOverLifetime;
            ssz.enabled = true;
            // Smoke grows from 0.6 to 1.5 times its start size over its lifetime.
            ssz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.6f, 1f, 1.5f));
            var renS = smkGo.GetComponent<ParticleSystemRenderer>();
            renS.renderMode = ParticleSystemRenderMode.Billboard;
            if (_smokeMat) renS.sharedMaterial = _smokeMat;

            _rageParticlesRoot.SetActive(false);
        }

        private void SetMaxRageVisuals(bool active)
        {
            Transform modelT = _body && _body.modelLocator ? _body.modelLocator.modelTransform : null;
            // The model and its components are looked up lazily because the model may not exist
            // yet when the controller wakes.
            if (!_characterModel && modelT) _characterModel = modelT.GetComponent<CharacterModel>();
            if (modelT) EnsureRageParticles(modelT);
            if (active)
            {
                if (_rageParticlesRoot)
                {
                    _rageParticlesRoot.SetActive(true);
                    _emberPs?.Play();
                    _smokePs?.Play();
                }
                if (_berserkOverlay == null && _eliteRedSheenMat && _characterModel)
                {
                    // The duration is huge and destruction at end is off, so the overlay stays
                    // until it is removed when max rage ends or on destroy.
                    _berserkOverlay = TemporaryOverlayManager.AddOverlay(_characterModel.gameObject);
                    _berserkOverlay.originalMaterial = _eliteRedSheenMat;
                    _berserkOverlay.animateShaderAlpha = false;
                    _berserkOverlay.duration = 999999f;
                    _berserkOverlay.destroyComponentOnEnd = false;
                    _berserkOverlay.destroyObjectOnEnd = false;
                    _berserkOverlay.AddToCharacterModel(_characterModel);
                }
            }
            else
            {
                if (_rageParticlesRoot)
                {
                    // The off state clears existing particles at once; the particle root itself
                    // stays active.
                    _emberPs?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    _smokePs?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                if (_berserkOverlay != null)
                {
                    _berserkOverlay.RemoveFromCharacterModel();
                    _berserkOverlay.Destroy();
                    _berserkOverlay = null;
                }
            }
        }

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Applies only to this survivor's bodies and reads only buffs, so it gives the same
            // result on server and clients.
            if (!sender || sender.bodyIndex != ElronixSurvivor.ElronixBodyIndex) return;
            int r = RageStackBuff ? sender.GetBuffCount(RageStackBuff) : 0;
            bool mx = MaxRageBuff && sender.HasBuff(MaxRageBuff);
            // A flat +0.15 attack speed multiplier unless the meter is capped.
            if (!(RageCappedBuff && sender.HasBuff(RageCappedBuff)))
            {
                args.attackSpeedMultAdd += 0.15f;
            }

            if (mx)
            {
                // Max rage gives +30% damage and move speed, plus 1% per rage above 30: 34 rage
                // gives ×1.34 damage and +0.34 move speed.
                int extra = Mathf.Max(0, r - BaseMaxRage);
                args.damageTotalMult *= 1.30f + 0.01f * extra;
                args.moveSpeedMultAdd += 0.30f + 0.01f * extra;
            }
            else if (r > 0)
            {
                // Below max, each stack gives 0.5%: 20 rage gives ×1.10 damage and +0.10 move
                // speed, so reaching 30 jumps from ×1.145 to ×1.30.
                args.damageTotalMult *= 1f + 0.005f * r;
                args.moveSpeedMultAdd += 0.005f * r;
            }

            // Boulder charge is read from the component rather than a buff, so it only affects
            // peers where SetBoulderCharge was called.
            ElronixRageController ctrl = sender.GetComponent<ElronixRageController>();
            if (ctrl != null && ctrl.IsChargingBoulder)
            {
                // Movement speed slowdown while charging Boulder Smash
                args.moveSpeedTotalMult *= 0.75f;
            }
        }
    }

    /// <summary>
    /// Carries a client's landed-attack rage gain to the server. The parameterless constructor lets
    /// the networking API create an instance on receipt, before Deserialize fills it.
    /// </summary>
    public sealed class SyncRageAttackMsg : INetMessage, ISerializableObject
    {
        private NetworkInstanceId _netId;
        private float _amount;

        public SyncRageAttackMsg()
        {
        }

        public SyncRageAttackMsg(NetworkInstanceId netId, float amount)
        {
            _netId = netId;
            _amount = amount;
        }

        public void Serialize(NetworkWriter writer)
        {
            // The write order here must match the read order in Deserialize.
            writer.Write(_netId);
            writer.Write(_amount);
        }

        public void Deserialize(NetworkReader reader)
        {
            _netId = reader.ReadNetworkId();
            _amount = reader.ReadSingle();
        }

        public void OnReceived()
        {
            // Ignored off the server; if the object or its controller is missing, the message is
            // dropped.
            if (!NetworkServer.active) return;
            GameObject obj = Util.FindNetworkObject(_netId);
            ElronixRageController ctrl = obj ? obj.GetComponent<ElronixRageController>() : null;
            ctrl?.AddRageServer(_amount);
        }
    }

    /// <summary>
    /// Follows the same pattern for barrier grants, and GrantBarrierServer re-checks max rage and
    /// the hit count on arrival.
    /// </summary>
    public sealed class SyncHitBarrierMsg : INetMessage, ISerializableObject
    {
        private NetworkInstanceId _netId;
        private int _hits;

        public SyncHitBarrierMsg()
        {
        }

        public SyncHitBarrierMsg(NetworkInstanceId netId, int hits)
        {
            _netId = netId;
            _hits = hits;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(_netId);
            // Written as a 32-bit int to match ReadInt32 below.
            writer.Write(_hits);
        }

        public void Deserialize(NetworkReader reader)
        {
            _netId = reader.ReadNetworkId();
            _hits = reader.ReadInt32();
        }

        public void OnReceived()
        {
            if (!NetworkServer.active) return;
            GameObject obj = Util.FindNetworkObject(_netId);
            ElronixRageController ctrl = obj ? obj.GetComponent<ElronixRageController>() : null;
            ctrl?.GrantBarrierServer(_hits);
        }
    }
}
