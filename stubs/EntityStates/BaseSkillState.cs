// Stand-in for RoR2's EntityStates.BaseSkillState: a state started by a skill slot, which can ask whether that slot's key is held.
using RoR2;

namespace EntityStates
{
    public class BaseSkillState : BaseState
    {
        // Set by GenericSkill when it starts this state.
        public GenericSkill activatorSkillSlot { get; set; }

        // The input bank's button for the slot that started this state is down.
        protected bool IsKeyDownAuthority()
        {
            SkillLocator locator = skillLocator;
            InputBankTest bank = inputBank;
            if (!locator || !bank || !activatorSkillSlot)
            {
                return false;
            }
            switch (locator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary:
                    return bank.skill1.down;
                case SkillSlot.Secondary:
                    return bank.skill2.down;
                case SkillSlot.Utility:
                    return bank.skill3.down;
                case SkillSlot.Special:
                    return bank.skill4.down;
                default:
                    return false;
            }
        }
    }
}
