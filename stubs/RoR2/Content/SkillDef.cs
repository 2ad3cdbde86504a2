// Stand-in for RoR2's RoR2.Skills.SkillDef: what a skill slot runs, its stock and cooldown rules.
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        // Per-slot data a SkillDef keeps on the GenericSkill it is assigned to.
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public int baseMaxStock = 1;
        public float baseRechargeInterval = 1f;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool fullRestockOnAssign = true;
        public bool isCombatSkill = true;
        public bool mustKeyPress;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return null;
        }

        // The activation state, told which slot started it.
        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState);
            if (state is BaseSkillState skillState)
            {
                skillState.activatorSkillSlot = skillSlot;
            }
            return state;
        }

        /// <summary>
        /// This body is empty in this stub; the game's base OnExecute sets the activation state on
        /// the slot's state machine and takes stockToConsume from its stock.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
        }
    }
}
