// Stand-in for RoR2's DamageInfo and its enums (DamageType, DamageColorIndex, AttackerFiltering): one hit's data.
using System;
using UnityEngine;

namespace RoR2
{
    // game: a [Flags] uint wrapped in DamageTypeCombo; the plain enum is enough here. Only recorded on the hit.
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1u << 0,
        BypassArmor = 1u << 1,
        Stun1s = 1u << 5,
        Nullify = 1u << 10
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Bleed,
        Heal,
        Item,
        WeakPoint
    }

    public enum AttackerFiltering
    {
        Default,
        AlwaysHit,
        NeverHitSelf,
        AlwaysHitSelf
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageType damageType = DamageType.Generic;
        public DamageColorIndex damageColorIndex = DamageColorIndex.Default;
    }
}
