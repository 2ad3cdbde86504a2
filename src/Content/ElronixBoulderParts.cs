using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;
using DordaRio.Assets;
using DordaRio.Components;

namespace DordaRio.Content
{
    /// <summary>
    /// Glow and sparks in the left hand while the boulder charges; both grow with the charge. The
    /// charge state destroys this object on exit.
    /// </summary>
    public sealed class ElronixBoulderHandCharge : MonoBehaviour
    {
        private Transform _glow;
        private ParticleSystem _sparks;

        /// <summary>
        /// Either argument may be null. Without a glow template a small rock from the pack forms in
        /// the hand instead; without a spark material there are no sparks.
        /// </summary>
        public void Init(GameObject glowTemplate, Material sparkMat)
        {
            GameObject glow;
            if (glowTemplate)
            {
                glow = Instantiate(glowTemplate, transform, false);
                foreach (ParticleSystem ps in glow.GetComponentsInChildren<ParticleSystem>(true))
                    ps.Play(true);
            }
            else
            {
                glow = new GameObject("ElronixBoulderChargeGlow");
                glow.transform.SetParent(transform, false);
                if (ElronixAssetPack.RockMesh && ElronixAssetPack.Materials.TryGetValue("rock", out Material rockMat))
                {
                    glow.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.RockMesh;
                    glow.AddComponent<MeshRenderer>().sharedMaterial = rockMat;
                }
            }
            glow.transform.localPosition = Vector3.zero;
            _glow = glow.transform;

            if (sparkMat)
            {
                var sparksObj = new GameObject("ElronixBoulderChargeSparks");
                sparksObj.transform.SetParent(transform, false);
                _sparks = sparksObj.AddComponent<ParticleSystem>();
                var main = _sparks.main;
                main.loop = true;
                main.playOnAwake = true;
                // World space, so the sparks trail behind the hand as it winds up.
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.45f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 4.5f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.14f);
                main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.2f);
                main.maxParticles = 80;
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(1f, 0.72f, 0.22f, 0.95f),
                    new Color(1f, 0.5f, 0.12f, 0.85f));
                var emission = _sparks.emission;
                emission.enabled = true;
                var shape = _sparks.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = 0.3f;
                var pr = sparksObj.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = sparkMat;
                _sparks.Play();
            }
            UpdateCharge(0f);
        }

        public void UpdateCharge(float charge01)
        {
            float c = Mathf.Clamp01(charge01);
            if (_glow) _glow.localScale = Vector3.one * Mathf.Lerp(0.3f, 1.3f, c);
            if (_sparks)
            {
                var emission = _sparks.emission;
                emission.rateOverTime = Mathf.Lerp(6f, 70f, c);
                var shape = _sparks.shape;
                shape.radius = Mathf.Lerp(0.2f, 0.55f, c);
            }
        }
    }

    /// <summary>
    /// Tumbles the boulder mesh on the ghost. Each throw picks its own spin.
    /// </summary>
    public sealed class ElronixBoulderSpin : MonoBehaviour
    {
        private Vector3 _degPerSec;

        private void Awake()
        {
            float sign = UnityEngine.Random.Range(0, 2) == 0 ? -1f : 1f;
            _degPerSec = new Vector3(UnityEngine.Random.Range(260f, 420f), UnityEngine.Random.Range(60f, 140f) * sign, UnityEngine.Random.Range(-40f, 40f));
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            transform.localRotation = transform.localRotation * Quaternion.Euler(_degPerSec.x * dt, _degPerSec.y * dt, _degPerSec.z * dt);
        }
    }

    /// <summary>
    /// Extra downward pull on the boulder projectile on top of world gravity. Throws leave at 40
    /// to 105 units/s with little lift, so world gravity alone would send a full charge flat for
    /// over a hundred units; with the extra pull it lands in a visible arc at roughly 25 to 80.
    /// </summary>
    public sealed class ElronixBoulderGravity : MonoBehaviour
    {
        private const float ExtraGravity = 18f;

        private Rigidbody _rb;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            if (_rb && !_rb.isKinematic)
                _rb.velocity = _rb.velocity + Vector3.down * (ExtraGravity * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// The boulder's impact, in place of the Titan rock's stock explosion. The first impact blasts
    /// at the point with the projectile's damage, crit and force on the owner's team, Pulverizes
    /// every body hit, credits the owner's rage like a landed skill, plays the explosion and
    /// removes the projectile. Later contacts in the same frame are ignored.
    /// </summary>
    public sealed class ElronixBoulderImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Blast radius at AoE multiplier 1 (base health). The multiplier follows max health (1 to
        /// 3), so the blast spans 9 to 27 units.
        /// </summary>
        public const float BaseBlastRadius = 9f;
        public const float PulverizeDuration = 8f;

        private bool _impacted;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (_impacted) return;
            _impacted = true;

            var controller = GetComponent<ProjectileController>();
            var projectileDamage = GetComponent<ProjectileDamage>();
            GameObject owner = controller ? controller.owner : null;
            var rage = owner ? owner.GetComponent<ElronixRageController>() : null;
            float aoe = rage ? rage.GetAoeMultiplier() : 1f;
            float radius = BaseBlastRadius * aoe;
            Vector3 point = impactInfo.estimatedPointOfImpact;

            // Damage is the server's; every peer that sees the impact gets the explosion.
            if (NetworkServer.active && projectileDamage)
            {
                var filter = GetComponent<TeamFilter>();
                var blast = new BlastAttack
                {
                    attacker = owner,
                    inflictor = gameObject,
                    teamIndex = owner ? TeamComponent.GetObjectTeam(owner) : (filter ? filter.teamIndex : TeamIndex.Neutral),
                    position = point,
                    radius = radius,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseDamage = projectileDamage.damage,
                    baseForce = projectileDamage.force,
                    bonusForce = Vector3.up * (projectileDamage.force * 0.25f),
                    crit = projectileDamage.crit,
                    procCoefficient = controller ? controller.procCoefficient : 1f,
                    damageType = DamageType.Stun1s,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                };
                var res = blast.Fire();
                if (res.hitPoints != null)
                {
                    foreach (var hit in res.hitPoints)
                    {
                        var body = hit.hurtBox && hit.hurtBox.healthComponent ? hit.hurtBox.healthComponent.body : null;
                        if (body) body.AddTimedBuff(RoR2Content.Buffs.Pulverized, PulverizeDuration);
                    }
                }
                // One landed attack, plus barrier per enemy hit, as the skill states credit theirs.
                if (rage && res.hitCount > 0)
                {
                    rage.NotifyLandedAttackAuthority(ElronixRageController.RagePerLandedAttack);
                    rage.NotifyEnemyHitsForBarrierAuthority(res.hitCount);
                }
            }

            ElronixVFX.SpawnBoulderExplosion(point, radius, aoe);
            ElronixSoundPlayer.PlayAtPosition("sunder_2", point, 1f, 60f, 0.9f, 1.02f);
            Destroy(gameObject);
        }
    }
}
