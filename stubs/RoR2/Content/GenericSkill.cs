// Stand-in for RoR2's GenericSkill: a body's skill slot, holding one variant of its family with stock and cooldown.
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        [SerializeField]
        private SkillFamily _skillFamily;

        private SkillDef _baseSkill;
        private bool _assigned;

        public SkillFamily skillFamily => _skillFamily;

        // The chosen variant (the family's default until SetBaseSkill / SetVariant).
        public SkillDef baseSkill
        {
            get
            {
                EnsureAssigned();
                return _baseSkill;
            }
        }

        public SkillDef skillDef => baseSkill;

        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }

        public int stock { get; set; }

        public int maxStock { get; private set; }

        // Counts up to the recharge interval while a stock is missing.
        public float rechargeStopwatch { get; set; }

        /// <summary>
        /// The SkillDef's interval is used as is in this stub. RoR2 scales it by the body's
        /// cooldown scale and takes off flat reductions, so items never shorten recharge here.
        /// </summary>
        public float finalRechargeInterval => skillDef ? Mathf.Max(0f, skillDef.baseRechargeInterval) : 0f;

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        // The machine the skill's state runs on.
        public EntityStateMachine stateMachine
        {
            get
            {
                SkillDef def = skillDef;
                return def ? EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName) : null;
            }
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            _assigned = true;
            _baseSkill = newSkillDef;
            skillInstanceData = newSkillDef ? newSkillDef.OnAssigned(this) : null;
            // Only baseMaxStock counts here, unlike RoR2, where bonus stock from the body is
            // added.
            maxStock = newSkillDef ? newSkillDef.baseMaxStock : 0;
            rechargeStopwatch = 0f;
            if (!newSkillDef || newSkillDef.fullRestockOnAssign)
            {
                stock = maxStock;
            }
            else
            {
                stock = Mathf.Min(stock, maxStock);
            }
        }

        public bool IsReady()
        {
            SkillDef def = skillDef;
            return def && stock >= def.requiredStock;
        }

        // Ready, and the target machine has no pending state and lets the skill's priority interrupt its state.
        public bool CanExecute()
        {
            if (!IsReady())
            {
                return false;
            }
            EntityStateMachine machine = stateMachine;
            return machine && !machine.HasPendingState() && machine.CanInterruptState(skillDef.interruptPriority);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            SkillDef def = skillDef;
            EntityState state = def.InstantiateNextState(this);
            if (state == null)
            {
                return false;
            }
            stateMachine.SetInterruptState(state, def.interruptPriority);
            if (def.cancelSprintingOnActivation)
            {
                CharacterBody body = characterBody;
                if (body)
                {
                    body.isSprinting = false;
                }
            }
            stock -= def.stockToConsume;
            def.OnExecute(this);
            return true;
        }

        private void EnsureAssigned()
        {
            if (!_assigned && _skillFamily)
            {
                SetBaseSkill(_skillFamily.defaultSkillDef);
            }
        }

        private void Awake()
        {
            EnsureAssigned();
        }

        private void FixedUpdate()
        {
            SkillDef def = skillDef;
            if (!def)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            def.OnFixedUpdate(this, dt);
            if (stock >= maxStock)
            {
                return;
            }
            // With beginSkillCooldownOnSkillEnd the clock waits while the skill's own state runs.
            if (def.beginSkillCooldownOnSkillEnd)
            {
                EntityStateMachine machine = stateMachine;
                System.Type activation = def.activationState.stateType;
                if (machine && machine.state != null && activation != null && machine.state.GetType() == activation)
                {
                    rechargeStopwatch = 0f;
                    return;
                }
            }
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                stock = Mathf.Min(maxStock, stock + Mathf.Max(1, def.rechargeStock));
                rechargeStopwatch = 0f;
            }
        }
    }
}
