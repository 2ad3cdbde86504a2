// Stand-in for RoR2's EntityStates.BaseState: a state that copies the body's stats on entry and aims from the input bank.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float moveSpeedStat;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                moveSpeedStat = body.moveSpeed;
                critStat = body.crit;
            }
        }

        protected Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank)
            {
                return new Ray(bank.aimOrigin, bank.aimDirection);
            }
            Transform t = transform;
            return t ? new Ray(t.position, t.forward) : new Ray(Vector3.zero, Vector3.forward);
        }

        // There is no character direction to turn.
        protected void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
        }

        // True with a chance of critStat percent.
        protected bool RollCrit()
        {
            return critStat > 0f && Random.value * 100f < critStat;
        }
    }
}
