// Stand-in for RoR2's EntityStates.GenericCharacterMain: the body's main state, turning the input bank into movement, jumps and skills.
using RoR2;
using RoR2.Skills;

namespace EntityStates
{
    public class GenericCharacterMain : BaseState
    {
        // Only the authority acts on its input.
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }
            InputBankTest bank = inputBank;
            if (!bank)
            {
                return;
            }
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = bank.moveVector;
                CharacterBody body = characterBody;
                int maxJumps = body ? body.maxJumpCount : 1;
                if (bank.jump.justPressed && (motor.isGrounded || motor.jumpCount < maxJumps))
                {
                    motor.Jump(1f, 1f);
                }
            }
            SkillLocator locator = skillLocator;
            if (locator)
            {
                HandleSkill(locator.primary, bank.skill1);
                HandleSkill(locator.secondary, bank.skill2);
                HandleSkill(locator.utility, bank.skill3);
                HandleSkill(locator.special, bank.skill4);
            }
        }

        // A held key fires the slot; a mustKeyPress skill needs a fresh press.
        private static void HandleSkill(GenericSkill slot, InputBankTest.ButtonState button)
        {
            if (!slot)
            {
                return;
            }
            SkillDef def = slot.skillDef;
            if (!def)
            {
                return;
            }
            if (def.mustKeyPress ? button.justPressed : button.down)
            {
                slot.ExecuteIfReady();
            }
        }
    }
}
