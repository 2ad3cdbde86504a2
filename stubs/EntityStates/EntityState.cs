// Stand-in for RoR2's EntityStates.EntityState: one state of an EntityStateMachine, with lookups of the body's components.
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public class EntityState
    {
        // Set by the machine when the state is handed to it.
        public EntityStateMachine outer;

        // Seconds since OnEnter: the machine adds the fixed step before each FixedUpdate and the frame time before each Update.
        protected internal float fixedAge;
        protected internal float age;

        protected GameObject gameObject => outer ? outer.gameObject : null;

        protected Transform transform => outer ? outer.transform : null;

        protected CharacterBody characterBody => Get<CharacterBody>();

        protected CharacterMotor characterMotor => Get<CharacterMotor>();

        protected InputBankTest inputBank => Get<InputBankTest>();

        protected SkillLocator skillLocator => Get<SkillLocator>();

        protected ModelLocator modelLocator => Get<ModelLocator>();

        protected bool isAuthority => Util.HasEffectiveAuthority(gameObject);

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        protected Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        // The named child of the model's ChildLocator.
        protected Transform FindModelChild(string childName)
        {
            Transform model = GetModelTransform();
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        // The model's HitBoxGroup with this groupName.
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model)
            {
                return null;
            }
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
            {
                if (group && group.groupName == groupName)
                {
                    return group;
                }
            }
            return null;
        }

        protected TeamIndex GetTeam()
        {
            return TeamComponent.GetObjectTeam(gameObject);
        }

        private T Get<T>() where T : Component
        {
            return outer ? outer.GetComponent<T>() : null;
        }
    }
}
