// Stand-in for RoR2's DamageInfo and its enums (DamageType, DamageColorIndex, AttackerFiltering): one hit's data.
using System;
using UnityEngine;

namespace RoR2
{
    // game: a [Flags] uint wrapped in DamageTypeCombo; the plain enum is enough here. Only held by the attacks.
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Stun1s = 1u << 5,
        Nullify = 1u << 10
    }

    public enum DamageColorIndex : byte
    {
        Default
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
        public Vector3 position;
    }
}
