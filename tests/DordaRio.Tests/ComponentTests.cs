/*
 * Drives Elronix components frame by frame through the Session and HostLoop harness and checks
 * what they leave behind. It covers the forward slam wave's ground reports and single completion,
 * the boulder's one-time blast inside a scaled radius, the hand-charge visuals growing with
 * charge, and the pillar ribbon mesh building during a swing and emptying after it. Each test
 * makes a new Session first. The asserts then read HostLoop's live components, scene roots and
 * recorded damage after time is advanced with Frame or RunFor.
 */
using System.Collections.Generic;
using System.Linq;
using DordaRio.Components;
using DordaRio.Content;
using DordaRio.Example;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace DordaRio.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void ForwardWaveRunsToItsEndOnTheGroundAndCompletesOnce()
        {
            var session = new Session();
            var hits = new List<Vector3>();
            int completed = 0;
            // Starts above the ground: every report is the ground point under the front.
            ElronixVFX.SpawnForwardSlamWave(new Vector3(5f, 2f, 0f), new Vector3(0f, 0.5f, 2f), 4f, 2f, 5, false, 1f,
                (pos, normal) => hits.Add(pos), () => completed++);

            int frames = 0;
            // The loop is capped at 100 frames, so a runner that never finishes fails the asserts
            // instead of hanging the test.
            while (HostLoop.Live<ElronixForwardWaveRunner>().Any() && frames < 100)
            {
                HostLoop.Frame();
                frames++;
            }
            // Half a second more after the runner is gone lets any late second completion or extra
            // report show up before the counts are checked.
            session.RunFor(0.5f);

            Assert.Equal(1, completed);
            // There is exactly one ground report for each frame the runner was alive.
            Assert.Equal(frames, hits.Count);
            Assert.True(frames > 5, $"the front jumped to its end in {frames} frames");
            // Every report keeps x at 5 and lies at y 0, though the wave starts at y 2 and its
            // second argument has y 0.5.
            Assert.All(hits, h => Assert.Equal(new Vector3(5f, 0f, h.z), h));
            // Consecutive pairs pass when z grows or when the later one is 10, so repeats are
            // allowed only at the end point.
            Assert.True(hits.Zip(hits.Skip(1), (a, b) => b.z > a.z || b.z == 10f).All(x => x), "front moves forward every frame");
            // The last report must match 10 to three decimal places.
            Assert.Equal(10f, hits.Last().z, 3);
            // The wave's root object must be gone from the scene once the run ends.
            Assert.DoesNotContain(HostLoop.SceneRoots, r => r.name == "ElronixForwardWave");
        }

        [Fact]
        public void BoulderImpactBlastsWithinTheOwnersScaledRadiusOnce()
        {
            var session = new Session();
            // Four times base health doubles the AoE multiplier, so the blast reaches 18, not 9.
            session.Body.baseMaxHealth = 640f;
            session.Body.RecalculateStats();
            var rage = session.Player.GetComponent<ElronixRageController>();
            // The radius is recomputed here from the same rage multiplier the blast uses, so the
            // enemy placements below track it.
            float radius = ElronixBoulderImpact.BaseBlastRadius * rage.GetAoeMultiplier();
            Assert.True(radius > 1.5f * ElronixBoulderImpact.BaseBlastRadius, $"radius {radius}");

            var point = new Vector3(40f, 1f, 0f);
            // The two enemies are set radius − 1.5 and radius + 2 from the impact point, so only
            // the first lies inside the blast.
            var inside = session.SpawnEnemy(point.x + radius - 1.5f, 0f, 2000f);
            var outside = session.SpawnEnemy(point.x, radius + 2f, 2000f);
            session.RunFor(HostLoop.FrameTime);

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = ElronixVFX.BoulderProjectilePrefab,
                position = point + Vector3.up * 5f,
                rotation = Quaternion.identity,
                owner = session.Player,
                damage = 100f,
                force = 2000f
            });
            // Firing must have created exactly one live impact component, which the test then
            // calls directly.
            var impact = HostLoop.Live<ElronixBoulderImpact>().Single();
            // A second contact in the same frame must not blast again.
            impact.OnProjectileImpact(new ProjectileImpactInfo { estimatedPointOfImpact = point, estimatedImpactNormal = Vector3.up });
            impact.OnProjectileImpact(new ProjectileImpactInfo { estimatedPointOfImpact = point, estimatedImpactNormal = Vector3.up });
            session.RunFor(HostLoop.FrameTime);

            // A single entry of 100, the projectile's damage, shows the blast hit the inside enemy
            // once despite the two impact calls.
            Assert.Equal(new[] { 100f }, HostLoop.Damage.Where(d => d.Victim == inside.gameObject).Select(d => d.Amount));
            Assert.True(inside.HasBuff(RoR2Content.Buffs.Pulverized));
            Assert.DoesNotContain(HostLoop.Damage, d => d.Victim == outside.gameObject);
            Assert.False(outside.HasBuff(RoR2Content.Buffs.Pulverized));
            // Rage equals exactly one landed attack's worth, so the doubled impact was counted
            // once.
            Assert.Equal((int)ElronixRageController.RagePerLandedAttack, rage.Rage);
            // The impact component must be destroyed after its blast.
            Assert.Empty(HostLoop.Live<ElronixBoulderImpact>());
        }

        [Fact]
        public void HandChargeGlowAndSparksGrowWithTheCharge()
        {
            new Session();
            var charge = ElronixVFX.CreateBoulderHandCharge(new GameObject("Hand").transform);
            // The glow is taken as the charge object's first child.
            var glow = charge.transform.GetChild(0);
            var sparks = charge.transform.Find("ElronixBoulderChargeSparks").GetComponent<ParticleSystem>();

            // Select is lazy, so ToArray runs UpdateCharge for each level in turn and reads each
            // tuple right after its own level is set.
            var grown = new[] { 0f, 0.5f, 1f }.Select(c =>
            {
                charge.UpdateCharge(c);
                // In the stub, rateOverTime.constant returns the curve's constantMax.
                return (glow: glow.localScale.x, rate: sparks.emission.rateOverTime.constant);
            }).ToArray();
            // The glow must be above zero even at zero charge, then strictly grow with charge.
            Assert.True(grown[0].glow > 0f && grown[0].glow < grown[1].glow && grown[1].glow < grown[2].glow, string.Join(", ", grown));
            Assert.True(grown[0].rate < grown[1].rate && grown[1].rate < grown[2].rate, string.Join(", ", grown));
        }

        [Fact]
        public void PillarRibbonBuildsWhileSwingingAndFadesAfter()
        {
            var session = new Session();
            var anim = session.Body.modelLocator.modelTransform.GetComponent<ElronixAnimator>();
            // The ribbon component is on the model from the start, though its scene object appears
            // only once a swing begins.
            Assert.NotNull(session.Body.modelLocator.modelTransform.GetComponentInChildren<ElronixPillarSwingRibbon>());
            session.RunFor(0.1f);
            // An idle body never makes a ribbon object.
            Assert.DoesNotContain(HostLoop.SceneRoots, r => r.name == "ElronixPillarRibbon");

            anim.SetPillarTrail(true, 1f);
            session.RunFor(HostLoop.FrameTime * 2f);
            // The mesh is fetched once, so the later counts assume the ribbon keeps reusing this
            // same Mesh.
            var mesh = HostLoop.SceneRoots.Single(r => r.name == "ElronixPillarRibbon").GetComponent<MeshFilter>().sharedMesh;
            int early = mesh.vertexCount;
            session.RunFor(HostLoop.FrameTime * 4f);
            int swinging = mesh.vertexCount;
            Assert.True(early > 0 && swinging > early, $"{early} then {swinging}");
            // Vertices come in pairs, and each two neighbouring pairs make a quad of two
            // triangles. For example, 10 vertices give 5 pairs, 4 quads and 24 indices.
            Assert.Equal((swinging / 2 - 1) * 6, mesh.triangles.Length);

            anim.SetPillarTrail(false);
            session.RunFor(HostLoop.FrameTime * 2f);
            int fading = mesh.vertexCount;
            // Right after the trail is turned off, the ribbon still has vertices but no longer
            // gains any.
            Assert.True(fading > 0 && fading <= swinging, $"{swinging} then {fading}");
            session.RunFor(0.5f);
            // After another half second the ribbon has faded to an empty mesh.
            Assert.Equal(0, mesh.vertexCount);
        }
    }
}
