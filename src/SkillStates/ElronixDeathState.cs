/*
 * On death, runs the base death handling, then crossfades the model to a death clip and plays a
 * death sound, skipping whichever component the model lacks.
 */
using UnityEngine;
using EntityStates;
using DordaRio.Components;

namespace DordaRio.SkillStates
{
    public sealed class ElronixDeathState : GenericCharacterDeath
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var modelTransform = GetModelTransform();
            if (modelTransform)
            {
                modelTransform.GetComponent<ElronixAnimator>()?.CrossFade("death", 0.08f, 1f, true);
                modelTransform.GetComponent<ElronixSoundPlayer>()?.Play("death_1", 0.85f, 30f, pitchMin: 0.94f, pitchMax: 1.06f);
            }
        }
    }
}
