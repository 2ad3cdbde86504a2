// Stand-in for RoR2's SkillLocator: which GenericSkill is the body's primary, secondary, utility and special.
using System;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public SkillSlot FindSkillSlot(GenericSkill skillComponent)
        {
            if (!skillComponent)
            {
                return SkillSlot.None;
            }
            if (skillComponent == primary)
            {
                return SkillSlot.Primary;
            }
            if (skillComponent == secondary)
            {
                return SkillSlot.Secondary;
            }
            if (skillComponent == utility)
            {
                return SkillSlot.Utility;
            }
            if (skillComponent == special)
            {
                return SkillSlot.Special;
            }
            return SkillSlot.None;
        }
    }
}
