// Stand-in for RoR2's RoR2.Skills.SkillFamily: the skill variants a slot may hold, in loadout order.
using System;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef
        {
            get
            {
                return variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
            }
        }
    }
}
