/*
 * Sets up a game scene, drives it frame by frame through HostLoop, and reports what each command
 * changed. It loads the plugin once per process, then builds a ground slab, the display model, the
 * player body and a HUD. Each Run call notes the lengths of HostLoop's sound, damage, state and
 * message logs, then performs one command, which may tick frames. It then reports only the entries
 * added since, plus the clips and new scene roots that Tick collected. Button holds are deadlines
 * in _holdUntil, checked against HostLoop.Now on every Tick, so input reaches the body only while
 * frames run. Status reads health, rage, buffs and the HUD text without advancing time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using DordaRio.Components;
using DordaRio.Content;

namespace DordaRio.Example
{
    /// <summary>
    /// The host's part, on the stand-in: loads the plugin as BepInEx does, builds a stage, spawns the
    /// survivor as the local player and runs typed commands on the host clock. The program's command
    /// loop and the tests both drive this class, so the host is put together in one place.
    /// </summary>
    public sealed class Session
    {
        private static readonly string[] Slots = { "primary", "secondary", "utility", "special" };
        /// <summary>
        /// Static, so the plugin object and the body catalog are set up once per process even when
        /// several sessions are built.
        /// </summary>
        private static bool _pluginLoaded;
        // The animator keeps its clip private; the host reads it only to show which clip plays.
        private static readonly FieldInfo ActiveClip = typeof(ElronixAnimator).GetField("_activeClip", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// One deadline per entry of Slots, on HostLoop's clock; Tick pushes slot i as held while
        /// HostLoop.Now is still below its deadline.
        /// </summary>
        private readonly float[] _holdUntil = new float[Slots.Length];
        /// <summary>
        /// Scene roots already accounted for. Tick reports a root only the first time it appears,
        /// so each command lists just the objects created during it. The constructor and SpawnEnemy
        /// pre-fill this set, so the stage, player and enemies never show up as spawns.
        /// </summary>
        private readonly HashSet<GameObject> _seenRoots = new HashSet<GameObject>();
        private readonly List<string> _spawned = new List<string>();
        /// <summary>
        /// Clips the animator switched to during the current command, in order; cleared at the
        /// start of each Run.
        /// </summary>
        private readonly List<string> _clips = new List<string>();
        /// <summary>
        /// Kept across commands, so a clip still playing from an earlier command is not listed
        /// again.
        /// </summary>
        private string _lastClip;
        /// <summary>
        /// A one-frame press: Tick pushes it once and then clears it, so a jump is pressed on one
        /// frame and released on the next.
        /// </summary>
        private bool _jumpTap;
        private int _enemyCount;

        public GameObject Player { get; }
        public CharacterBody Body { get; }
        public InputBankTest Input { get; }
        public HUD Hud { get; }
        public GameObject Display { get; }
        public List<CharacterBody> Enemies { get; } = new List<CharacterBody>();

        /// <summary>The clip the survivor's animator plays now.</summary>
        public string Clip => (ActiveClip.GetValue(Body.modelLocator.modelTransform.GetComponent<ElronixAnimator>()) as DordaRio.Assets.ElronixPoseClip)?.Name;

        /// <summary>Starts a fresh scene: stage, display model, the local player and its HUD.</summary>
        public Session()
        {
            LoadPlugin();
            HostLoop.Reset();

            // A 400 by 400 slab on the world layer whose top face lies at y 0 (centre -0.5, height
            // 1), so world-layer ground raycasts find it at the origin.
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            var box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(400f, 1f, 400f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);

            // The character select shows the display prefab with the default skin.
            Display = UnityEngine.Object.Instantiate(ElronixSurvivor.DisplayPrefab, new Vector3(0f, 0f, -40f), Quaternion.identity);
            // Index 0 is the first skin in the controller's list.
            Display.GetComponentInChildren<ModelSkinController>().ApplySkin(0);

            // The centre sits half a capsule above y 0, so the capsule's bottom rests on the
            // ground's top face.
            Player = UnityEngine.Object.Instantiate(ElronixSurvivor.BodyPrefab, new Vector3(0f, ElronixSurvivor.CapsuleHeight * 0.5f, 0f), Quaternion.identity);
            NetworkServer.Spawn(Player);
            Body = Player.GetComponent<CharacterBody>();
            Input = Player.GetComponent<InputBankTest>();
            // Aim starts along +z until an aim command changes it.
            Input.aimDirection = Vector3.forward;
            Body.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(0);

            Hud = new GameObject("HUD").AddComponent<HUD>();
            Hud.targetBodyObject = Player;
            // Everything present now counts as seen, so the first Run reports none of the setup's
            // objects as spawned.
            foreach (var root in HostLoop.SceneRoots) _seenRoots.Add(root);
        }

        /// <summary>Adds the plugin to a GameObject as BepInEx does, then lets the game load its body catalog.</summary>
        public static void LoadPlugin()
        {
            // Without this guard, a second Session would add a second plugin object and run the
            // catalog init again.
            if (_pluginLoaded) return;
            _pluginLoaded = true;
            new GameObject("BepInEx").AddComponent<ElronixPlugin>();
            BodyCatalog.RunInit();
        }

        /// <summary>What the start prints: the survivor, its slots, its skins and the display model.</summary>
        public List<string> Describe()
        {
            // Everything here is read from the prefab rather than the spawned player, so a variant
            // picked with SetVariant does not change these lines.
            var prefabBody = ElronixSurvivor.BodyPrefab.GetComponent<CharacterBody>();
            var lines = new List<string>
            {
                $"survivor {Language.GetString(ElronixSurvivor.ElronixSurvivorDef.displayNameToken)} body={ElronixSurvivor.BodyPrefab.name} index={(int)ElronixSurvivor.ElronixBodyIndex} subtitle=\"{Language.GetString(prefabBody.subtitleNameToken)}\""
            };
            var locator = ElronixSurvivor.BodyPrefab.GetComponent<SkillLocator>();
            // Same order as Slots, so index i pairs each slot name with its skill.
            var skills = new[] { locator.primary, locator.secondary, locator.utility, locator.special };
            for (int i = 0; i < Slots.Length; i++)
                lines.Add($"{Slots[i]}: " + string.Join(", ", skills[i].skillFamily.variants.Select(v => Language.GetString(v.skillDef.skillNameToken))));
            var skins = ElronixSurvivor.BodyPrefab.GetComponentInChildren<ModelSkinController>(true).skins;
            lines.Add("skins: " + string.Join(", ", skins.Select(s => Language.GetString(s.nameToken))));
            lines.Add("display shows: " + Shown(Display));
            return lines;
        }

        /// <summary>Runs one typed command and returns what happened during it, ending with the status line.</summary>
        public List<string> Run(string command)
        {
            // Runs of spaces give no empty words, so "press  primary" still works; missing or
            // unparsable arguments fall back through Num.
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return new List<string>();
            // Log lengths before the command, used with Skip below so only new entries are
            // reported. For example, if Sounds holds 12 entries and the command adds 2, Skip(12)
            // yields just those 2.
            int sounds = HostLoop.Sounds.Count, damage = HostLoop.Damage.Count, states = HostLoop.States.Count, messages = HostLoop.Messages.Count;
            _spawned.Clear();
            _clips.Clear();
            var extra = new List<string>();

            switch (words[0])
            {
                case "enemy":
                    // Defaults to (0, 0) with 2000 max health; one frame then runs.
                    SpawnEnemy(Num(words, 1, 0f), Num(words, 2, 0f), Num(words, 3, 2000f));
                    RunFor(HostLoop.FrameTime);
                    break;
                case "aim":
                    // Only the direction matters after normalizing; "aim 0 0 0" yields the zero
                    // vector.
                    Input.aimDirection = new Vector3(Num(words, 1, 0f), Num(words, 2, 0f), Num(words, 3, 1f)).normalized;
                    break;
                case "move":
                    // Kept until the next move command; no frames run here and y stays 0.
                    Input.moveVector = new Vector3(Num(words, 1, 0f), 0f, Num(words, 2, 0f));
                    break;
                case "jump":
                    _jumpTap = true;
                    // Two frames: the first pushes the jump as pressed, the second as released.
                    RunFor(HostLoop.FrameTime * 2f);
                    break;
                case "press":
                    // A missing or unknown slot name gives index -1, which Hold ignores, though
                    // Settle still runs; the default hold is 0.1 s.
                    Press(Array.IndexOf(Slots, words.Length > 1 ? words[1] : ""), Num(words, 2, 0.1f));
                    break;
                case "wait":
                    RunFor(Num(words, 1, 1f));
                    break;
                case "variant":
                    // The float is truncated, so "variant primary 1.7" picks index 1.
                    SetVariant(Array.IndexOf(Slots, words.Length > 1 ? words[1] : ""), (int)Num(words, 2, 0f));
                    break;
                case "skin":
                    Body.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin((int)Num(words, 1, 0f));
                    extra.Add("shows " + Shown(Body.modelLocator.modelTransform.gameObject));
                    break;
                case "hurt":
                    // The first spawned enemy is named as attacker if there is one.
                    Body.healthComponent.TakeDamage(new DamageInfo
                    {
                        damage = Num(words, 1, 10f),
                        attacker = Enemies.Count > 0 ? Enemies[0].gameObject : null,
                        position = Body.transform.position
                    });
                    RunFor(HostLoop.FrameTime);
                    break;
                case "level":
                    // Stats are recomputed right away, so the status line after the frame shows
                    // the new level's health.
                    Body.level = Num(words, 1, 1f);
                    Body.RecalculateStats();
                    RunFor(HostLoop.FrameTime);
                    break;
                default:
                    // No frames run, so only this line and the status line come back.
                    extra.Add($"unknown command {words[0]}");
                    break;
            }

            var lines = new List<string>();
            // Only the player's state changes are listed, not the enemies'. Output is grouped by
            // kind in a fixed order (states, clips, sounds, spawns, damage, messages), not by
            // time.
            lines.AddRange(HostLoop.States.Skip(states).Where(s => s.Owner == Player).Select(s => $"state {s.Machine} {s.State}"));
            lines.AddRange(_clips.Select(c => $"clip {c}"));
            lines.AddRange(HostLoop.Sounds.Skip(sounds).Select(s => $"sound {s.Name}"));
            // Roots with the same name fold into one line with their count, in first-seen order.
            lines.AddRange(_spawned.GroupBy(n => n).Select(g => $"spawn {g.Key} {g.Count()}"));
            lines.AddRange(HostLoop.Damage.Skip(damage).Select(d =>
                $"damage {d.Victim.name} {d.Amount:0.0} -> {d.HealthAfter:0.0}/{d.FullHealth:0.0}"));
            lines.AddRange(HostLoop.Messages.Skip(messages).Select(m => $"message {m.Message} -> {m.Destination}"));
            lines.AddRange(extra);
            lines.Add(Status());
            return lines;
        }

        /// <summary>The survivor's position, health, rage, buffs and the rage HUD's label.</summary>
        public string Status()
        {
            var rage = Player.GetComponent<ElronixRageController>();
            var hp = Body.healthComponent;
            var buffs = new List<string>();
            // Walks every buff index in the catalog and keeps those the survivor stacks at least
            // once, as name:count.
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                var def = BuffCatalog.GetBuffDef((BuffIndex)i);
                int count = Body.GetBuffCount(def);
                if (count > 0) buffs.Add($"{def.name}:{count}");
            }
            // The first text label under the HUD, inactive ones included; an empty label is
            // printed when there is none.
            var label = Hud.GetComponentsInChildren<TextMeshProUGUI>(true).FirstOrDefault();
            return $"status pos={Body.transform.position} hp={hp.health:0.0}/{hp.fullHealth:0.0} barrier={hp.barrier:0.0} " +
                $"rage={rage.Rage}/{rage.CurrentMaxRage} buffs={(buffs.Count > 0 ? string.Join(",", buffs) : "none")} hud=\"{(label ? label.text : "")}\"";
        }

        /// <summary>Spawns a monster-team body with one hurtbox, standing on the ground at (x, z).</summary>
        public CharacterBody SpawnEnemy(float x, float z, float hp)
        {
            // Names count up within a session: enemy1, enemy2 and so on.
            var go = new GameObject($"enemy{++_enemyCount}");
            // At y 1 the 2-unit hurtbox capsule, centred on the object, reaches exactly down to
            // the ground's top at y 0.
            go.transform.position = new Vector3(x, 1f, z);
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = hp;
            // With zero armor, hits are not reduced; zero move speed keeps it in place.
            body.baseArmor = 0f;
            body.baseMoveSpeed = 0f;
            body.baseDamage = 10f;
            go.AddComponent<HealthComponent>();
            // The hurtbox gets its own child collider on the entityPrecise layer and is linked
            // both ways to the health component and its group.
            var hurt = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            hurt.transform.SetParent(go.transform, false);
            var capsule = hurt.AddComponent<CapsuleCollider>();
            capsule.radius = 0.8f;
            capsule.height = 2f;
            var hurtBox = hurt.AddComponent<HurtBox>();
            hurtBox.healthComponent = go.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            var group = go.AddComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            hurtBox.hurtBoxGroup = group;
            // Every body is networked, as the game's server spawns them.
            go.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(go);
            // Marked seen at once, so the enemy this command created is not also reported as a
            // spawn.
            _seenRoots.Add(go);
            Enemies.Add(body);
            return body;
        }

        /// <summary>Holds a skill button for the given time, releases it, and lets the skill play out.</summary>
        public void Press(int slot, float seconds)
        {
            Hold(slot, seconds);
            // Settle follows the release, so the report covers the whole skill and not just the
            // held time.
            Settle();
        }

        /// <summary>Holds a skill button for the given time; it is released on the frame after.</summary>
        public void Hold(int slot, float seconds)
        {
            if (slot < 0) return;
            // For example, with Now at 3.0 and a 0.1 s hold the deadline is 3.1; RunFor then ticks
            // about 0.1 s of frames.
            _holdUntil[slot] = HostLoop.Now + seconds;
            RunFor(seconds);
        }

        /// <summary>Lets the skills play out: until both machines are back in their main state.</summary>
        public void Settle()
        {
            // Capped at 6 seconds of frames, so a machine that never returns to its main state
            // cannot stall a command.
            for (float t = 0f; t < 6f && !Idle(); t += HostLoop.FrameTime) Tick();
        }

        /// <summary>Picks a skill variant for a slot, as the loadout does.</summary>
        public void SetVariant(int slot, int index)
        {
            if (slot < 0) return;
            var locator = Player.GetComponent<SkillLocator>();
            var skill = new[] { locator.primary, locator.secondary, locator.utility, locator.special }[slot];
            // Swaps the slot's skill; no frames run.
            skill.SetBaseSkill(skill.skillFamily.variants[index].skillDef);
        }

        /// <summary>Lets time run, pushing the held buttons every frame as the player's controller does.</summary>
        public void RunFor(float seconds)
        {
            // Rounds to whole frames, at least one. If FrameTime were 0.02, "wait 1" would run 50
            // frames and "wait 0" would still run 1.
            int frames = Math.Max(1, (int)Math.Round(seconds / HostLoop.FrameTime));
            for (int i = 0; i < frames; i++) Tick();
        }

        private void Tick()
        {
            // Unity's object check is false once the player is destroyed, so input is no longer
            // pushed then.
            if (Player)
            {
                // Pushed before HostLoop.Frame, so the body sees this frame's buttons in the same
                // frame.
                Input.skill1.PushState(_holdUntil[0] > HostLoop.Now);
                Input.skill2.PushState(_holdUntil[1] > HostLoop.Now);
                Input.skill3.PushState(_holdUntil[2] > HostLoop.Now);
                Input.skill4.PushState(_holdUntil[3] > HostLoop.Now);
                Input.jump.PushState(_jumpTap);
                _jumpTap = false;
            }
            HostLoop.Frame();
            // Recorded only on change, so a clip lasting many frames appears once.
            if (Player && Clip != _lastClip) _clips.Add(_lastClip = Clip);
            foreach (var root in HostLoop.SceneRoots)
                if (_seenRoots.Add(root)) _spawned.Add(root.name);
        }

        private bool Idle()
        {
            foreach (var machine in Player.GetComponents<EntityStateMachine>())
                if (machine.state != null && machine.state.GetType() != machine.mainStateType.stateType) return false;
            return true;
        }

        private static string Shown(GameObject model)
        {
            var names = model.GetComponentsInChildren<Renderer>(true)
                .Where(r => r.gameObject.activeInHierarchy && !(r is ParticleSystemRenderer))
                .Select(r => r.gameObject.name);
            return string.Join(", ", names);
        }

        private static float Num(string[] words, int index, float fallback) =>
            words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }
}
