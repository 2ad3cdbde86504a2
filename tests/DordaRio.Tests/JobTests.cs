/*
 * Drives the survivor end to end through Session, which loads the plugin, spawns the player and
 * advances the process-wide HostLoop clock. Each test builds a session, feeds it input through
 * Press, Hold, Run commands and RunFor, then reads what HostLoop recorded: damage events, played
 * sounds, sent network messages, live objects and scene roots. StateOf, DamageTo and Played are
 * thin readers over those records and the player's state machines. Because the records are shared
 * statics, the assertions only hold when the current session is the only one writing to them. One
 * test also runs the shipped Example.dll as a separate process and reads its console output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DordaRio.Components;
using DordaRio.Content;
using DordaRio.Example;
using EntityStates;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

// The stand-in's scene and clock are one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordaRio.Tests
{
    /// <summary>One test a job of the start, through the session code the program runs.</summary>
    public class JobTests
    {
        /// <summary>
        /// Skill slot indices in the order Press and Hold take them; Utility, for instance, drives
        /// the player into UtilityRoll.
        /// </summary>
        private const int Primary = 0, Secondary = 1, Utility = 2, Special = 3;

        /// <summary>A session past the spawn state, with the survivor standing on the ground.</summary>
        private static Session Started()
        {
            // The spawn state ends somewhere between 0.32 s and 0.38 s without input (see the
            // spawn test), so 0.4 s is enough to reach ElronixMain.
            var session = new Session();
            session.RunFor(0.4f);
            return session;
        }

        /// <summary>
        /// Looks up the player's state machine by its custom name ("Body" or "Weapon") and returns
        /// the current state's type name, so tests can compare against plain strings.
        /// </summary>
        private static string StateOf(Session session, string machine) =>
            EntityStateMachine.FindByCustomName(session.Player, machine).state.GetType().Name;

        /// <summary>
        /// Keeps every recorded hit on this victim, in the order recorded, as bare amounts; a
        /// victim never hit gives an empty array.
        /// </summary>
        private static float[] DamageTo(CharacterBody victim) =>
            HostLoop.Damage.Where(d => d.Victim == victim.gameObject).Select(d => d.Amount).ToArray();

        /// <summary>
        /// Recorded sounds carry the full event name, so callers pass only the suffix, for example
        /// "roar_1" for Play_Elronix_roar_1.
        /// </summary>
        private static bool Played(string sound) => HostLoop.Sounds.Any(s => s.Name == $"Play_Elronix_{sound}");

        [Fact]
        public void Load_RegistersTheSurvivorItsSkillsBuffsTokensAndProjectile()
        {
            // Building a session loads the plugin; the session itself is not needed because only
            // the static registrations are checked.
            new Session();
            var def = ElronixSurvivor.ElronixSurvivorDef;
            Assert.Contains(def, ContentAddition.SurvivorDefs);
            Assert.Same(ElronixSurvivor.BodyPrefab, def.bodyPrefab);
            Assert.Same(ElronixSurvivor.DisplayPrefab, def.displayPrefab);
            Assert.Equal("Elronix, the Headcrusher", Language.GetString(def.displayNameToken));
            Assert.Equal("..and so he vanished, pillar still stained in red.", Language.GetString(def.outroFlavorToken));

            var locator = ElronixSurvivor.BodyPrefab.GetComponent<SkillLocator>();
            // Lists each variant's skill name token in family order, so in the secondary family
            // index 0 is the boulder and index 1 the roar, which is what "variant secondary 1"
            // selects later.
            string[] Names(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillNameToken).ToArray();
            Assert.Equal(new[] { "ELRONIX_PRIMARY_NAME" }, Names(locator.primary));
            Assert.Equal(new[] { "ELRONIX_SECONDARY_NAME", "ELRONIX_SECONDARY_ROAR_NAME" }, Names(locator.secondary));
            Assert.Equal(new[] { "ELRONIX_UTILITY_NAME" }, Names(locator.utility));
            Assert.Equal(new[] { "ELRONIX_SPECIAL_NAME" }, Names(locator.special));

            // A buff that maps back to itself through its own index was both registered and
            // assigned that index by the catalog.
            foreach (var buff in new[] { ElronixRageController.RageStackBuff, ElronixRageController.MaxRageBuff, ElronixRageController.RageCappedBuff })
                Assert.Same(buff, BuffCatalog.GetBuffDef(buff.buffIndex));
            Assert.Contains(ElronixVFX.BoulderProjectilePrefab, ContentAddition.Projectiles);

            // The index is looked up through the catalog's On hook once the catalog has loaded.
            Assert.NotEqual(BodyIndex.None, ElronixSurvivor.ElronixBodyIndex);
            Assert.Equal(BodyCatalog.FindBodyIndex("ElronixBody"), ElronixSurvivor.ElronixBodyIndex);
        }

        [Fact]
        public void Start_RunsTypedCommandsAndRegistersTheSoundBankOnlyWhenPresent()
        {
            // The program, run as a user runs it, from a copy of its folder.
            var dir = Directory.CreateTempSubdirectory("elronix").FullName;
            // Copies only the .dll, .json and .zpak files, so the first run starts without
            // ElronixBank.bnk.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".json") || f.EndsWith(".zpak")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));

            string Run()
            {
                // Standard input is redirected so the test can type commands just as a user would
                // at the console.
                var start = new ProcessStartInfo("dotnet", "Example.dll") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
                using var process = Process.Start(start);
                process.StandardInput.Write("enemy 0 6\npress primary\n");
                // Closing input ends the command stream; the program then exits, which lets
                // ReadToEnd return.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }

            var without = Run();
            Assert.Contains("ElronixBank.bnk missing", without);
            Assert.Contains("secondary: Vaal Boulder, Primate Roar", without);
            // 36 is 300% of the 12 base damage, leaving 2000 - 36 = 1964 health.
            Assert.Contains("damage enemy1 36.0 -> 1964.0/2000.0", without);
            // One landed cleave gives 5 rage against the default cap of 30.
            Assert.Contains("rage=5/30", without);

            // A one-byte file is enough here; the program only needs the file to be present, and
            // the log line carries its full path.
            File.WriteAllBytes(Path.Combine(dir, "ElronixBank.bnk"), new byte[] { 1 });
            Assert.Contains($"Registered Wwise SoundBank: {Path.Combine(dir, "ElronixBank.bnk")}", Run());
        }

        [Fact]
        public void Spawn_RoarsThenEndsAfterItsTimeOrAtOnceOnInput()
        {
            var session = new Session();
            session.RunFor(0.02f);
            // After 0.02 s the body is still spawning and the spawn roar has already played.
            Assert.Equal("ElronixSpawnState", StateOf(session, "Body"));
            Assert.True(Played("roar_1"));
            // 0.32 s in it is still spawning, and by 0.38 s it is in ElronixMain, so the spawn
            // time ends between the two.
            session.RunFor(0.3f);
            Assert.Equal("ElronixSpawnState", StateOf(session, "Body"));
            session.RunFor(0.06f);
            Assert.Equal("ElronixMain", StateOf(session, "Body"));

            var moved = new Session();
            moved.RunFor(0.02f);
            // Any move input cuts the spawn short: this body reaches ElronixMain after 0.08 s,
            // well before the 0.32 s it would otherwise take.
            moved.Input.moveVector = Vector3.forward;
            moved.RunFor(0.06f);
            Assert.Equal("ElronixMain", StateOf(moved, "Body"));
        }

        [Fact]
        public void Main_RunsJumpsAndGlidesAfterARollUntilLanding()
        {
            var session = Started();
            // One second of running at the base move speed of 7 should cover between 5 and 7 m,
            // allowing for acceleration.
            session.Input.moveVector = Vector3.forward;
            session.RunFor(1f);
            Assert.Equal("run", session.Clip);
            Assert.True(Played("step_1") || Played("step_2"));
            Assert.InRange(session.Body.transform.position.z, 5f, 7f);
            Assert.Equal(7f, session.Body.characterMotor.velocity.z, 1);

            session.Input.moveVector = Vector3.zero;
            session.Run("jump");
            Assert.Equal("air", session.Clip);
            session.RunFor(1.5f);

            var rage = session.Player.GetComponent<ElronixRageController>();
            // A roll leaves the body gliding with air control off until the motor collides;
            // landing clears both flags.
            session.Press(Utility, 0.1f);
            Assert.True(rage.IsPostDashGliding);
            Assert.True(session.Body.characterMotor.disableAirControlUntilCollision);
            session.RunFor(1f);
            Assert.True(session.Body.characterMotor.isGrounded);
            Assert.False(rage.IsPostDashGliding);
            Assert.False(session.Body.characterMotor.disableAirControlUntilCollision);
        }

        [Fact]
        public void Primary_CleavesLeftRightThenFinisherLungingAtTheEnemyAndGivesRageOnlyWhenItLands()
        {
            var session = Started();
            // SpawnEnemy takes x, z and health; this enemy stands 10 m straight ahead with 2000
            // health.
            var enemy = session.SpawnEnemy(0f, 10f, 2000f);
            var clips = new[] { "cleave_left", "cleave_right", "cleave_finisher" };
            foreach (var clip in clips)
            {
                // Three presses step through the combo in order, and only the third, the finisher,
                // plays the slam sound.
                var output = session.Run("press primary");
                Assert.Contains($"clip {clip}", output);
                Assert.Equal(clip == "cleave_finisher", output.Contains("sound Play_Elronix_finisher_slam"));
            }

            // 300%, 300% and 600% of 12 damage, each raised 0.5% per rage stack held (0, 5, 10).
            Assert.Equal(new[] { 36f, 36.9f, 75.6f }, DamageTo(enemy).Select(d => MathF.Round(d, 1)));
            // The lunge has carried the body more than 4 m toward the enemy at z = 10.
            Assert.True(session.Body.transform.position.z > 4f);
            // Three landed hits at 5 rage each give 15.
            Assert.Equal(15, session.Player.GetComponent<ElronixRageController>().Rage);

            // With no enemy around the cleave lands nothing, so no rage is gained.
            var missed = Started();
            missed.Press(Primary, 0.1f);
            Assert.Equal(0, missed.Player.GetComponent<ElronixRageController>().Rage);
        }

        [Fact]
        public void SecondaryBoulder_ChargesThenThrowsABoulderThatBlastsAndPulverizes()
        {
            var session = Started();
            // The boulder's blast should reach the enemy at 52 m but not the one 24 m beyond it.
            var enemy = session.SpawnEnemy(0f, 52f, 2000f);
            var beyond = session.SpawnEnemy(0f, 76f, 2000f);
            // Half a second into the hold it is still charging, with one crosshair request, the
            // hand effect and move speed at 7 × 0.75 = 5.25; grunt_2 has not played yet.
            session.Hold(Secondary, 0.5f);
            Assert.Equal("SecondaryBoulder", StateOf(session, "Weapon"));
            Assert.Single(CrosshairUtils.requests);
            Assert.Single(HostLoop.Live<ElronixBoulderHandCharge>());
            Assert.Equal(7f * 0.75f, session.Body.moveSpeed, 3);
            Assert.False(Played("grunt_2"));

            // 2.1 s of holding in all reaches full charge and plays grunt_2; after Settle the
            // crosshair request and the hand effect are gone.
            session.Hold(Secondary, 1.6f);
            Assert.True(Played("grunt_2"));
            session.Settle();
            Assert.Empty(CrosshairUtils.requests);
            Assert.Empty(HostLoop.Live<ElronixBoulderHandCharge>());
            // Full charge: 800% damage at 105 speed.
            var boulder = HostLoop.Live<RoR2.Projectile.ProjectileDamage>().Single();
            // 96 is 800% of 12.
            Assert.Equal(96f, boulder.damage, 3);

            session.RunFor(2f);
            // Within 2 s the boulder has hit and no projectile is left; the near enemy takes the
            // single 96 hit and is Pulverized.
            Assert.Empty(HostLoop.Live<RoR2.Projectile.ProjectileDamage>());
            Assert.Equal(96f, DamageTo(enemy).Single(), 3);
            Assert.True(enemy.HasBuff(RoR2Content.Buffs.Pulverized));
            Assert.Empty(DamageTo(beyond));
        }

        [Fact]
        public void SecondaryRoar_HitsEnemiesInRangeMakesThemWeakAndAlwaysGivesRage()
        {
            var session = Started();
            var near = session.SpawnEnemy(0f, 12f, 2000f);
            var far = session.SpawnEnemy(0f, 16f, 2000f);
            session.Run("variant secondary 1");
            var output = session.Run("press secondary");
            Assert.Contains("state Weapon SecondaryRoar", output);

            // 60 is 500% of 12; the roar reaches 12 m but not 16 m.
            Assert.Equal(60f, DamageTo(near).Single(), 3);
            Assert.Empty(DamageTo(far));
            // Weak for 8 s from the roar, which the press has already played out.
            session.RunFor(6.5f);
            Assert.True(near.HasBuff(RoR2Content.Buffs.Weak));
            // Still Weak 6.5 s after the press and gone by 8.5 s, which fits the 8 s duration.
            session.RunFor(2f);
            Assert.False(near.HasBuff(RoR2Content.Buffs.Weak));

            var alone = Started();
            alone.Run("variant secondary 1");
            alone.Press(Secondary, 0.1f);
            // The roar gives 10 rage even when it hits nobody.
            Assert.Equal(10, alone.Player.GetComponent<ElronixRageController>().Rage);

            // A client's roar weakens too: the server applies the Weak it asks for.
            var client = Started();
            var target = client.SpawnEnemy(0f, 12f, 2000f);
            client.Run("variant secondary 1");
            // With the server flag off the player acts as a client for the press; the flag is
            // restored before checking, so the Weak seen comes through the server path.
            NetworkServer.active = false;
            client.Press(Secondary, 0.1f);
            NetworkServer.active = true;
            Assert.True(target.HasBuff(RoR2Content.Buffs.Weak));
        }

        [Fact]
        public void Utility_RollsWithArmorRammingEachEnemyOnce()
        {
            var session = Started();
            var first = session.SpawnEnemy(0f, 6f, 2000f);
            var second = session.SpawnEnemy(0.5f, 12f, 2000f);
            session.Hold(Utility, 0.1f);
            Assert.Equal("UtilityRoll", StateOf(session, "Body"));
            Assert.True(session.Body.HasBuff(RoR2Content.Buffs.ArmorBoost));
            // While the roll lasts the body holds ArmorBoost and its armor reads 220.
            Assert.Equal(220f, session.Body.armor, 3);

            session.Settle();
            Assert.False(session.Body.HasBuff(RoR2Content.Buffs.ArmorBoost));
            // Each enemy is rammed once for 72 (600% of 12), even though the second stands off to
            // the side, 0.5 m away from the roll's line.
            Assert.Equal(new[] { 72f }, DamageTo(first));
            Assert.Equal(new[] { 72f }, DamageTo(second));
        }

        [Fact]
        public void SpecialTap_SlamsAndSendsAWaveHittingNoEnemyTwice()
        {
            var session = Started();
            // One enemy inside the slam ring at 4 m and one that only the wave reaches at 20 m.
            var ring = session.SpawnEnemy(0f, 4f, 2000f);
            var wave = session.SpawnEnemy(0f, 20f, 2000f);
            var output = session.Run("press special");
            Assert.Contains("state Weapon SpecialSlamState", output);
            Assert.Contains("clip slam", output);
            Assert.DoesNotContain("clip spin", output);
            session.RunFor(1f);

            // Each takes exactly one 120 hit (1000% of 12), so neither the ring nor the wave hits
            // anyone twice.
            Assert.Equal(new[] { 120f }, DamageTo(ring));
            Assert.Equal(new[] { 120f }, DamageTo(wave));
        }

        [Fact]
        public void SpecialHold_SpinsTwiceThenMegaSlamsAndDelaysTheNextCharge()
        {
            var session = Started();
            var enemy = session.SpawnEnemy(0f, 6f, 20000f);
            // The number after "press special" is a hold time of 1.5 s, long enough to start
            // spinning instead of slamming at once.
            var output = session.Run("press special 1.5");
            Assert.Contains("clip spin", output);
            Assert.Contains("clip mega_slam", output);
            session.RunFor(1f);

            // Two spin ticks at 350%, then the mega slam at 3000%, raised by the rage they built.
            var hits = DamageTo(enemy);
            Assert.Equal(3, hits.Length);
            Assert.Equal(42f, hits[0], 3);
            Assert.Equal(42f, hits[1], 3);
            // 3000% of 12 is 360; at 10 rage it is raised 5%, to 378.
            Assert.Equal(360f * (1f + 0.005f * 10), hits[2], 2);

            // 6 s of cooldown plus the 3 s the mega slam adds.
            session.RunFor(6.5f);
            // Still on cooldown 6.5 s after the hold and ready 3 s later, which fits 6 s plus the
            // 3 s the mega slam adds.
            Assert.Equal(0, session.Player.GetComponent<SkillLocator>().special.stock);
            session.RunFor(3f);
            Assert.Equal(1, session.Player.GetComponent<SkillLocator>().special.stock);
        }

        [Fact]
        public void Rage_BuildsToBerserkGrantsBarrierDecaysAndScalesAoeWithHealth()
        {
            var session = Started();
            // An enemy with 100000 health survives every press, so every press lands.
            session.SpawnEnemy(0f, 5f, 100000f);
            var rage = session.Player.GetComponent<ElronixRageController>();
            var model = session.Body.modelLocator.modelTransform;
            float scale = model.localScale.x;
            // Six landed cleaves at 5 rage each reach the cap of 30 and trigger berserk.
            for (int i = 0; i < 6; i++) session.Press(Primary, 0.1f);

            Assert.Equal(30, rage.Rage);
            Assert.True(rage.IsMaxRage);
            Assert.True(Played("berserk_roar"));
            Assert.Contains(HostLoop.SceneRoots, r => r.name == "ElronixBerserkEmberBurst");
            // Berserk raises move speed to 7 × 1.3 = 9.1.
            Assert.Equal(7f * 1.3f, session.Body.moveSpeed, 2);
            session.RunFor(1f);
            // Within a second of berserk the model has grown past 1.25 times its size and carries
            // an overlay.
            Assert.True(model.localScale.x > scale * 1.25f);
            Assert.NotEmpty(model.GetComponent<CharacterModel>().activeOverlays);

            // Berserk hits give 5% of max health as barrier per enemy hit.
            float barrier = session.Body.healthComponent.barrier;
            session.Press(Primary, 0.1f);
            // 5% of the 160 max health is 8 barrier for the one enemy hit.
            Assert.Equal(barrier + 160f * 0.05f, session.Body.healthComponent.barrier, 3);

            session.RunFor(3.5f);
            // 3.5 s after the last hit rage is still full; two seconds later decay has begun.
            Assert.Equal(30, rage.Rage);
            session.RunFor(2f);
            Assert.True(rage.Rage < 30);

            session.Run("level 10");
            // Level 10 gives 160 + 48 × 9 = 592 max health, so the multiplier is the square root
            // of 592 / 160 = 3.7, about 1.924.
            Assert.Equal(MathF.Sqrt((160f + 48f * 9f) / 160f), rage.GetAoeMultiplier(), 3);
        }

        [Fact]
        public void Hud_ShowsTheRageBarForElronixOnly()
        {
            var session = Started();
            session.SpawnEnemy(0f, 5f, 2000f);
            session.Press(Primary, 0.1f);
            session.RunFor(0.02f);
            var bar = session.Hud.transform.GetComponentsInChildren<RectTransform>(true).Single(t => t.name == "ElronixRageBar").gameObject;
            var fill = bar.transform.Find("Fill").GetComponent<Image>();
            var tick = (RectTransform)bar.transform.Find("BerserkTick");
            Assert.True(bar.activeSelf);
            // One landed hit gives 5 of 30 rage, about 0.167 fill, with the berserk tick hidden.
            Assert.Equal(5f / 30f, fill.fillAmount, 3);
            Assert.False(tick.gameObject.activeSelf);
            // Status puts the HUD text inside hud="…"; the second part after splitting is that
            // text with its closing quote trimmed.
            Assert.Equal("RAGE 5/30 (+15% AS)  |  AOE 1.00x", session.Status().Split("hud=\"")[1].TrimEnd('"'));
            var calm = fill.color;

            // +100% attack speed raises the cap to 45, so the berserk tick shows at 30/45.
            RecalculateStatsAPI.StatHookEventHandler bonus = (body, args) => args.attackSpeedMultAdd += 1f;
            RecalculateStatsAPI.GetStatCoefficients += bonus;
            try
            {
                session.Body.RecalculateStats();
                var rage = session.Player.GetComponent<ElronixRageController>();
                rage.AddRageServer(30f);
                session.RunFor(0.02f);
                Assert.NotEqual(calm, fill.color);
                // 5 + 30 = 35 rage against the raised cap of 45 gives a fill of about 0.778, and
                // the tick sits at 30 / 45, about 0.667, of the bar's width.
                Assert.Equal(35f / 45f, fill.fillAmount, 3);
                Assert.True(tick.gameObject.activeSelf);
                Assert.Equal(30f / 45f, tick.anchorMin.x, 3);
                Assert.StartsWith("BERSERK +15% AS (35/45)", session.Status().Split("hud=\"")[1]);
            }
            finally
            {
                RecalculateStatsAPI.GetStatCoefficients -= bonus;
            }

            // Once the HUD targets a body that is not Elronix, the rage bar hides.
            session.Hud.targetBodyObject = session.Enemies[0].gameObject;
            session.RunFor(0.02f);
            Assert.False(bar.activeSelf);
        }

        [Fact]
        public void Death_PutsTheBodyInTheDeathStateWithClipAndSound()
        {
            var session = Started();
            // 5000 damage is far past the body's health, so it dies at once.
            var output = session.Run("hurt 5000");
            Assert.Contains("state Body ElronixDeathState", output);
            Assert.Contains("clip death", output);
            Assert.True(Played("death_1"));
            Assert.False(session.Body.healthComponent.alive);
        }

        [Fact]
        public void Skins_SwapElronixAndSergeantObjectsOnBodyAndDisplay()
        {
            var session = Started();
            // The "shows " line of the command's output lists the objects visible after the skin
            // is applied.
            var shown = session.Run("skin 1").Single(l => l.StartsWith("shows "));
            Assert.Contains("Sergeant", shown);
            Assert.DoesNotContain("ElronixPillarMesh", shown);
            Assert.DoesNotContain("ElronixBodyMesh", shown);

            shown = session.Run("skin 0").Single(l => l.StartsWith("shows "));
            Assert.DoesNotContain("Sergeant", shown);
            Assert.Contains("ElronixPillarMesh", shown);

            // The last line of Describe covers the character-select display, which has its own
            // ModelSkinController and is skinned apart from the body.
            Assert.DoesNotContain("Sergeant", session.Describe().Last());
            session.Display.GetComponentInChildren<ModelSkinController>().ApplySkin(1);
            Assert.Contains("Sergeant", session.Describe().Last());
            Assert.DoesNotContain("ElronixPillarMesh", session.Describe().Last());
        }

        [Fact]
        public void Network_AnimationAndBarrierPassThroughMessages()
        {
            var session = Started();
            session.SpawnEnemy(0f, 5f, 2000f);
            session.Press(Primary, 0.1f);
            // A landed cleave broadcasts its clip to clients.
            Assert.Contains(HostLoop.Messages, m => m.Message == nameof(SyncElronixAnimMsg) && m.Destination == "Clients");

            // As a client the berserk barrier goes to the server as a message.
            var rage = session.Player.GetComponent<ElronixRageController>();
            rage.AddRageServer(30f);
            UnityEngine.Networking.NetworkServer.active = false;
            // Two enemy hits while berserk give 2 × 5% of 160 = 16 barrier; as a client the
            // request goes to the server, and the barrier still arrives because the message is
            // handled in the same process.
            rage.NotifyEnemyHitsForBarrierAuthority(2);
            Assert.Contains(HostLoop.Messages, m => m.Message == nameof(SyncHitBarrierMsg) && m.Destination == "Server");
            Assert.Equal(16f, session.Body.healthComponent.barrier, 3);
        }
    }
}
