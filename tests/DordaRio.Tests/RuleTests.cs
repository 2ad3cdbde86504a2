/*
 * Checks single rules apart from the full combo: the pose animator's crossfades on a bare rig with
 * made-up clips, the rage cap, decay and berserk barrier, cleave lunging and hitbox scaling,
 * gap-close targeting, boulder charge serialization, and how animation messages are routed.
 * WithRig swaps test clips into the shared ElronixAssetPack.PoseClips and puts the originals back
 * in a finally block, so later tests see the pack unchanged. The other tests run on a Session and
 * read HostLoop's records, or flip NetworkServer.active and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;
using DordaRio.Example;
using DordaRio.SkillStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace DordaRio.Tests
{
    public class RuleTests
    {
        // The placeholder pack holds rest poses only; these clips move bone 0 to x so poses can be told apart.
        private static ElronixPoseClip Clip(string name, float x, float duration = 1f, bool loop = false)
        {
            // Arrays are laid out frame by frame, BoneCount entries per frame; i % bones == 0
            // picks bone 0 in both frames, so the clip holds one constant pose with bone 0 at x.
            int bones = ElronixAssetPack.Bones.Count;
            var clip = new ElronixPoseClip
            {
                Name = name, Duration = duration, Loop = loop, FrameCount = 2, BoneCount = bones,
                Pos = new Vector3[2 * bones], Rot = new Quaternion[2 * bones], Scale = new Vector3[2 * bones]
            };
            for (int i = 0; i < 2 * bones; i++)
            {
                clip.Pos[i] = i % bones == 0 ? new Vector3(x, 0f, 0f) : Vector3.zero;
                clip.Rot[i] = Quaternion.identity;
                clip.Scale[i] = Vector3.one;
            }
            return clip;
        }

        // Swaps test clips into the shared pack, builds a bare rig with an animator, runs the check, restores the pack.
        private static void WithRig(Dictionary<string, ElronixPoseClip> clips, Action<ElronixAnimator, Transform> check)
        {
            // Loads the plugin so the pack is filled, then resets HostLoop so the clock and
            // records start empty.
            Session.LoadPlugin();
            HostLoop.Reset();
            // Saves only the clips being overridden; each name must already exist in the pack,
            // since the dictionary indexer throws on a missing key.
            var saved = clips.Keys.ToDictionary(k => k, k => ElronixAssetPack.PoseClips[k]);
            try
            {
                foreach (var pair in clips) ElronixAssetPack.PoseClips[pair.Key] = pair.Value;
                var rig = new GameObject("Rig");
                var bones = new List<Transform>();
                // Bones are listed parent first: a non-negative ParentIndex must point to an
                // earlier entry, and a negative one hangs the bone under the rig root.
                foreach (var def in ElronixAssetPack.Bones)
                {
                    var bone = new GameObject(def.Name).transform;
                    bone.SetParent(def.ParentIndex >= 0 ? bones[def.ParentIndex] : rig.transform, false);
                    bones.Add(bone);
                }
                // bones[0] is the bone the test clips move, so its local x shows which pose is
                // playing.
                check(rig.AddComponent<ElronixAnimator>(), bones[0]);
            }
            finally
            {
                foreach (var pair in saved) ElronixAssetPack.PoseClips[pair.Key] = pair.Value;
            }
        }

        [Fact]
        public void CrossfadeBlendsFromTheCurrentPose()
        {
            var clips = new Dictionary<string, ElronixPoseClip>
            {
                ["idle"] = Clip("idle", 0f, loop: true),
                ["cleave_left"] = Clip("cleave_left", 10f),
                ["slam"] = Clip("slam", -10f)
            };
            WithRig(clips, (anim, bone) =>
            {
                // Runs idle first so the fade starts from an established pose.
                HostLoop.Step(0.1f);
                anim.CrossFade("cleave_left", 0.2f);
                HostLoop.Step(0.1f);
                // Half the fade (smoothstep 0.5): halfway from rest 0 to 10.
                Assert.Equal(5f, bone.localPosition.x, 3);
                anim.CrossFade("slam", 0.2f);
                HostLoop.Step(0.1f);
                // Starts from the mid-fade 5, not from rest or from the last target.
                Assert.Equal(-2.5f, bone.localPosition.x, 3);
            });
        }

        [Fact]
        public void ActionsReturnToLocomotionButBoulderChargeHolds()
        {
            var clips = new Dictionary<string, ElronixPoseClip>
            {
                ["idle"] = Clip("idle", 0f, loop: true),
                ["cleave_left"] = Clip("cleave_left", 10f, 0.2f),
                ["boulder_charge"] = Clip("boulder_charge", 7f, 0.2f)
            };
            WithRig(clips, (anim, bone) =>
            {
                anim.CrossFade("boulder_charge", 0.05f);
                HostLoop.Step(0.6f);
                // The 0.2 s boulder charge clip is long over after 0.6 s, yet bone 0 holds its 7
                // instead of returning to idle.
                Assert.Equal(7f, bone.localPosition.x, 3);
                anim.CrossFade("cleave_left", 0.05f);
                HostLoop.Step(0.1f);
                // The 0.05 s fade is done, so the cleave's pose of 10 shows fully.
                Assert.Equal(10f, bone.localPosition.x, 3);
                // An unknown name changes nothing: the cleave still ends back in idle.
                anim.CrossFade("no_such_clip", 0.05f);
                HostLoop.Step(0.5f);
                Assert.Equal(0f, bone.localPosition.x, 3);
            });
        }

        [Fact]
        public void RageCapGrowsWithBonusAttackSpeedAndCappingDropsTheBonus()
        {
            var session = new Session();
            var rage = session.Body.GetComponent<ElronixRageController>();
            // With no bonus attack speed the cap is 30.
            Assert.Equal(30, rage.CurrentMaxRage);
            RecalculateStatsAPI.StatHookEventHandler bonus = (body, args) =>
            {
                if (body == session.Body) args.attackSpeedMultAdd += 1f;
            };
            RecalculateStatsAPI.GetStatCoefficients += bonus;
            try
            {
                session.Body.RecalculateStats();
                // +100% attack speed raises the cap from 30 to 45.
                Assert.Equal(45, rage.CurrentMaxRage);
                Assert.Equal(2.15f, session.Body.attackSpeed, 3);
                rage.AddRageServer(100f);
                Assert.Equal(45, rage.Rage);
                // Filling to the cap clamps 100 rage to 45 and drops attack speed from 2.15 to
                // 2.00, while the cap itself stays 45.
                Assert.Equal(2f, session.Body.attackSpeed, 3);
                Assert.Equal(45, rage.CurrentMaxRage);
            }
            finally
            {
                RecalculateStatsAPI.GetStatCoefficients -= bonus;
            }
        }

        [Fact]
        public void RageDecaysAfterGraceAndDamageTakenRestartsGrace()
        {
            var session = new Session();
            var rage = session.Body.GetComponent<ElronixRageController>();
            // 20 rage with no hits; three seconds later it has not decayed, since the grace is
            // still running.
            rage.AddRageServer(20f);
            session.RunFor(3f);
            Assert.Equal(20, rage.Rage);
            // A 10 damage hit at 3 s restarts the grace.
            session.Body.healthComponent.TakeDamage(new DamageInfo { damage = 10f, position = session.Body.transform.position });
            // Without the hit the grace would end at 4 s and rage would be 7.5 by 6.5 s.
            session.RunFor(3.5f);
            Assert.Equal(20, rage.Rage);
            // Grace from the hit ends at 7 s; one second of decay at 5/s.
            session.RunFor(1.5f);
            Assert.Equal(15, rage.Rage);
        }

        [Fact]
        public void BarrierPerEnemyHitOnlyWhileBerserk()
        {
            var session = new Session();
            var rage = session.Body.GetComponent<ElronixRageController>();
            var health = session.Body.healthComponent;
            rage.NotifyEnemyHitsForBarrierAuthority(2);
            // Hits before berserk give no barrier.
            Assert.Equal(0f, health.barrier);
            rage.AddRageServer(30f);
            Assert.True(rage.IsMaxRage);
            rage.NotifyEnemyHitsForBarrierAuthority(2);
            // Two hits while berserk give 2 × 5% = 10% of full health.
            Assert.Equal(health.fullHealth * 0.1f, health.barrier, 3);
        }

        [Fact]
        public void ClientLandedAttackReachesTheServerAsAMessage()
        {
            var session = new Session();
            var rage = session.Body.GetComponent<ElronixRageController>();
            NetworkServer.active = false;
            try
            {
                // With the server flag off the attack goes to the server as a message; the 5 rage
                // still shows because the message is handled in the same process.
                rage.NotifyLandedAttackAuthority(5f);
                Assert.Contains(("SyncRageAttackMsg", "Server"), HostLoop.Messages);
                Assert.Equal(5, rage.Rage);
            }
            finally
            {
                NetworkServer.active = true;
            }
        }

        [Fact]
        public void CleaveDoesNotLungeWhenAnEnemyIsAlreadyClose()
        {
            var session = new Session();
            // An enemy 2.5 m ahead is already within the cleave's reach.
            var enemy = session.SpawnEnemy(0f, 2.5f, 5000f);
            session.RunFor(0.02f);
            session.Press(0, 0.1f);
            Assert.Contains(HostLoop.Damage, d => d.Victim == enemy.gameObject);
            // The body has not moved forward, so no lunge happened.
            Assert.Equal(0f, session.Body.transform.position.z, 2);
        }

        [Fact]
        public void CleaveHitBoxReturnsToBaseScaleOnExit()
        {
            var session = new Session();
            // Four times the base health gives an AoE multiplier of 2.
            session.Body.baseMaxHealth *= 4f;
            session.Body.RecalculateStats();
            var hitBox = session.Body.modelLocator.modelTransform.Find("CleaveHitBox");
            var baseScale = hitBox.localScale;
            var weapon = EntityStateMachine.FindByCustomName(session.Player, "Weapon");
            weapon.SetNextState(new PrimaryCleave());
            session.RunFor(0.3f);
            // 0.3 s into the cleave the hitbox is scaled by that AoE multiplier of 2.
            Assert.Equal(baseScale.x * 2f, hitBox.localScale.x, 3);
            session.RunFor(1f);
            Assert.IsType<EntityStates.Idle>(weapon.state);
            // Once the weapon machine is back in Idle the hitbox is back to its exact base scale.
            Assert.Equal(baseScale, hitBox.localScale);
        }

        [Fact]
        public void GapCloserSkipsTargetsWithinReach()
        {
            var session = new Session();
            var near = session.SpawnEnemy(0f, 2.5f, 5000f);
            // The far enemy stands 8 m ahead and 1 m to the side, outside reach.
            var far = session.SpawnEnemy(1f, 8f, 5000f);
            session.RunFor(0.02f);
            var pos = session.Body.transform.position;
            var nearBox = near.GetComponent<HurtBoxGroup>().mainHurtBox;
            var farBox = far.GetComponent<HurtBoxGroup>().mainHurtBox;
            // Measured to the capsule's nearest point, less the 1.2 reach (the centre would give 1.3).
            Assert.Equal(0.54f, SpecialSpinSlam.GetHorizontalEdgeDistance(pos, nearBox), 2);
            var aim = new Ray(pos, Vector3.forward);
            var team = session.Body.teamComponent.teamIndex;
            // Sorted by distance the near one comes first, but it is already in reach.
            var target = SpecialSpinSlam.FindGapCloseTarget(session.Body, team, aim, 45f, BullseyeSearch.SortMode.Distance);
            // The far enemy is chosen because the near one is skipped.
            Assert.Same(farBox, target);
        }

        [Fact]
        public void BoulderThrowChargeSurvivesSerializationClamped()
        {
            HostLoop.Reset();
            // Pairs of sent and received charge: 0.4 stays 0.4, 1.7 comes back as 1 and -0.5 as 0,
            // so the charge stays within 0 to 1.
            foreach (var (sent, received) in new[] { (0.4f, 0.4f), (1.7f, 1f), (-0.5f, 0f) })
            {
                var writer = new NetworkWriter();
                new SecondaryBoulderThrow { Charge = sent }.OnSerialize(writer);
                var copy = new SecondaryBoulderThrow();
                copy.OnDeserialize(new NetworkReader(writer.ToArray()));
                Assert.Equal(received, copy.Charge);
            }
        }

        [Fact]
        public void ClientPlaysReceivedClipAndAuthoritySkipsItsEcho()
        {
            var session = new Session();
            session.RunFor(0.02f);
            var before = session.Clip;
            new SyncElronixAnimMsg(session.Body.netId, "mega_slam", 0.05f, 1f).Send(NetworkDestination.Clients);
            // The body with authority has already played its own clip, so it ignores the echo and
            // keeps the clip it had.
            Assert.Equal(before, session.Clip);
            session.Player.GetComponent<NetworkIdentity>().hasAuthority = false;
            // With authority taken away the same message makes the body play mega_slam.
            new SyncElronixAnimMsg(session.Body.netId, "mega_slam", 0.05f, 1f).Send(NetworkDestination.Clients);
            Assert.Equal("mega_slam", session.Clip);
        }

        [Fact]
        public void OnlyASpawnedBodySendsItsClip()
        {
            var session = new Session();
            var copy = UnityEngine.Object.Instantiate(ElronixSurvivor.BodyPrefab).GetComponent<CharacterBody>();
            // An instantiated copy never spawned on the network keeps netId 0.
            Assert.Equal(0u, copy.netId.Value);
            var copyAnim = copy.modelLocator.modelTransform.GetComponent<ElronixAnimator>();
            SyncElronixAnimMsg.PlaySynced(copy, copyAnim, "slam", 0.05f, 1f);
            // The copy sends nothing, since no receiver could find a body by netId 0.
            Assert.Empty(HostLoop.Messages);
            var anim = session.Body.modelLocator.modelTransform.GetComponent<ElronixAnimator>();
            SyncElronixAnimMsg.PlaySynced(session.Body, anim, "slam", 0.05f, 1f);
            // The spawned body sends exactly one clip message, to clients.
            Assert.Equal(new[] { ("SyncElronixAnimMsg", "Clients") }, HostLoop.Messages);
        }
    }
}
