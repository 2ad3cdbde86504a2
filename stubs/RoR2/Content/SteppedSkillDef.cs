// Stand-in for RoR2's RoR2.Skills.SteppedSkillDef: a skill whose state is told a step that advances on each use.
using EntityStates;

namespace RoR2.Skills
{
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            // Seconds the slot could have fired but did not.
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data)
            {
                setter.SetStep(data.step);
            }
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step = stepCount > 0 ? (data.step + 1) % stepCount : 0;
                data.stepResetTimer = 0f;
            }
        }

        // Back to step 0 once the slot has been ready for stepGraceDuration without firing.
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data))
            {
                return;
            }
            if (skillSlot.CanExecute())
            {
                data.stepResetTimer += deltaTime;
            }
            else
            {
                data.stepResetTimer = 0f;
            }
            if (data.stepResetTimer > stepGraceDuration)
            {
                data.step = 0;
            }
        }
    }
}
