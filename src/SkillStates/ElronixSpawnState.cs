/*
 * Plays a spawn animation and roar on entry. On the authority, it then switches to the main state
 * after _dur seconds, or sooner on any movement, jump or skill input.
 */
using UnityEngine;
using EntityStates;
using DordaRio.Components;

namespace DordaRio.SkillStates
{
    public sealed class ElronixSpawnState : BaseState
    {
        private float _dur = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            var modelTransform = GetModelTransform();
            if (modelTransform)
            {
                modelTransform.GetComponent<ElronixAnimator>()?.CrossFade("spawn", 0.05f, 1.8f, true);
                modelTransform.GetComponent<ElronixSoundPlayer>()?.Play("roar_1", 0.65f, 28f, pitchMin: 0.94f, pitchMax: 1.06f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;

            // Movement counts once its squared length passes 0.05. Without an input bank, only the
            // timer can end the state.
            if ((inputBank && (inputBank.moveVector.sqrMagnitude > 0.05f
                || inputBank.jump.down || inputBank.skill1.down || inputBank.skill2.down
                || inputBank.skill3.down || inputBank.skill4.down)) || fixedAge >= _dur)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}
