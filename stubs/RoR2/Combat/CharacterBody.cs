// Stand-in for RoR2's CharacterBody: level stats, buffs and RecalculateStats (with R2API's GetStatCoefficients), no items or master.
using System;
using System.Collections.Generic;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class CharacterBody : NetworkBehaviour
    {
        /// <summary>
        /// Only None is defined here, while RoR2's BodyFlags carries many flags.
        /// </summary>
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0
        }

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public GameObject preferredPodPrefab;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;

        public float baseMaxHealth;
        public float levelMaxHealth;
        /// <summary>
        /// The regen and shield fields are held only. RecalculateStats works out no regen or
        /// maxShield here, while RoR2's CharacterBody does.
        /// </summary>
        public float baseRegen;
        public float levelRegen;
        public float baseMaxShield;
        public float levelMaxShield;
        public float baseDamage;
        public float levelDamage;
        public float baseArmor;
        public float levelArmor;
        public float baseMoveSpeed;
        public float levelMoveSpeed;
        public float sprintingSpeedMultiplier = 1.45f;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseCrit;
        public float levelCrit;
        public float baseJumpPower;
        public float levelJumpPower;
        public int baseJumpCount = 1;
        public float baseAcceleration;
        public bool autoCalculateLevelStats;
        public float level = 1f;

        private int[] _buffCounts = new int[0];
        private readonly List<TimedBuff> _timedBuffs = new List<TimedBuff>();
        private bool _isSprinting;

        public float maxHealth { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        public float armor { get; private set; }
        public float crit { get; private set; }
        public float jumpPower { get; private set; }
        public float acceleration { get; private set; }
        public int maxJumpCount { get; private set; }

        // Held only: nothing draws a crosshair.
        public float spreadBloom { get; private set; }

        /// <summary>
        /// Write-only here, whereas RoR2's isSprinting can also be read.
        /// </summary>
        public bool isSprinting
        {
            set
            {
                if (_isSprinting != value)
                {
                    _isSprinting = value;
                    RecalculateStats();
                }
            }
        }

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();

        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);

        public Vector3 corePosition => transform.position;

        private void Awake()
        {
            RecalculateStats();
        }

        private void Start()
        {
            RecalculateStats();
        }

        private void FixedUpdate()
        {
            if (_timedBuffs.Count == 0)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            for (int i = _timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = _timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    _timedBuffs.RemoveAt(i);
                    RemoveBuff(timed.buffIndex);
                }
                else
                {
                    _timedBuffs[i] = timed;
                }
            }
        }

        public void RecalculateStats()
        {
            float levelBonus = autoCalculateLevelStats ? Mathf.Max(0f, level - 1f) : 0f;
            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            float baseDamageNow = baseDamage + levelDamage * levelBonus;
            float baseAttackSpeedNow = baseAttackSpeed + levelAttackSpeed * levelBonus;
            float baseMoveSpeedNow = baseMoveSpeed + levelMoveSpeed * levelBonus;
            float armorNow = baseArmor + levelArmor * levelBonus;
            crit = baseCrit + levelCrit * levelBonus;
            jumpPower = baseJumpPower + levelJumpPower * levelBonus;
            acceleration = baseAcceleration;
            maxJumpCount = baseJumpCount;

            float damageMult = 1f;
            float moveMult = 1f;
            if (RoR2Content.Buffs.created)
            {
                if (HasBuff(RoR2Content.Buffs.ArmorBoost))
                {
                    armorNow += 200f;
                }
                if (HasBuff(RoR2Content.Buffs.Weak))
                {
                    armorNow -= 30f;
                    moveMult *= 0.6f;
                    damageMult *= 0.6f;
                }
                if (HasBuff(RoR2Content.Buffs.Pulverized))
                {
                    armorNow -= 60f;
                }
            }

            // Of the R2API coefficient args, only attackSpeedMultAdd, damageTotalMult,
            // moveSpeedMultAdd and moveSpeedTotalMult are read. Armor, health, crit, regen and
            // other additions from hooks have no effect here, unlike with R2API in the game.
            RecalculateStatsAPI.StatHookEventArgs args = new RecalculateStatsAPI.StatHookEventArgs();
            RecalculateStatsAPI.RaiseGetStatCoefficients(this, args);

            armor = armorNow;
            attackSpeed = baseAttackSpeedNow * (1f + args.attackSpeedMultAdd);
            damage = baseDamageNow * damageMult * args.damageTotalMult;
            float speed = baseMoveSpeedNow * moveMult * (1f + args.moveSpeedMultAdd) * args.moveSpeedTotalMult;
            if (_isSprinting)
            {
                speed *= sprintingSpeedMultiplier;
            }
            moveSpeed = speed;

            HealthComponent health = healthComponent;
            if (health)
            {
                health.fullHealth = maxHealth;
            }
        }

        public void SetSpreadBloom(float value, bool canOnlyIncrease = true)
        {
            if (canOnlyIncrease && value < spreadBloom)
            {
                return;
            }
            spreadBloom = Mathf.Clamp01(value);
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            return buffDef ? GetBuffCount(IndexOf(buffDef)) : 0;
        }

        public int GetBuffCount(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < _buffCounts.Length ? _buffCounts[i] : 0;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return GetBuffCount(buffDef) > 0;
        }

        public bool HasBuff(BuffIndex buffIndex)
        {
            return GetBuffCount(buffIndex) > 0;
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                AddBuff(IndexOf(buffDef));
            }
        }

        // A buff that cannot stack stays at 1.
        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (!def)
            {
                return;
            }
            int count = GetBuffCount(buffIndex);
            SetBuffCount(buffIndex, def.canStack ? count + 1 : 1);
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                RemoveBuff(IndexOf(buffDef));
            }
        }

        public void RemoveBuff(BuffIndex buffIndex)
        {
            int count = GetBuffCount(buffIndex);
            if (count > 0)
            {
                SetBuffCount(buffIndex, count - 1);
            }
        }

        // Changing a count recalculates the stats.
        public void SetBuffCount(BuffIndex buffIndex, int newCount)
        {
            int i = (int)buffIndex;
            if (i < 0 || i >= BuffCatalog.buffCount)
            {
                return;
            }
            if (i >= _buffCounts.Length)
            {
                Array.Resize(ref _buffCounts, BuffCatalog.buffCount);
            }
            newCount = Mathf.Max(0, newCount);
            if (_buffCounts[i] == newCount)
            {
                return;
            }
            _buffCounts[i] = newCount;
            RecalculateStats();
        }

        // A stacking buff gets a new stack with its own timer; a non-stacking one refreshes its timer.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef)
            {
                return;
            }
            BuffIndex index = IndexOf(buffDef);
            if (!buffDef.canStack)
            {
                for (int i = 0; i < _timedBuffs.Count; i++)
                {
                    if (_timedBuffs[i].buffIndex == index)
                    {
                        TimedBuff timed = _timedBuffs[i];
                        timed.timer = Mathf.Max(timed.timer, duration);
                        _timedBuffs[i] = timed;
                        if (!HasBuff(index))
                        {
                            AddBuff(index);
                        }
                        return;
                    }
                }
            }
            _timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
            AddBuff(index);
        }

        // Buff defs not registered yet (no ContentAddition) get their index here.
        private static BuffIndex IndexOf(BuffDef buffDef)
        {
            return BuffCatalog.Register(buffDef);
        }
    }
}
