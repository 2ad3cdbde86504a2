// Stand-in for RoR2's EntityStates.GenericCharacterDeath: the body's death state; it stops the motor and cannot be interrupted.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class GenericCharacterDeath : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            CharacterMotor motor = characterMotor;
            if (motor)
            {
                motor.moveDirection = Vector3.zero;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
