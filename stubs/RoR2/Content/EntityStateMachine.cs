// Stand-in for RoR2's EntityStateMachine: runs one EntityState at a time, switching at the next FixedUpdate.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        private EntityState _nextState;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject)
            {
                return null;
            }
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine && string.Equals(machine.customName, customName, StringComparison.Ordinal))
                {
                    return machine;
                }
            }
            return null;
        }

        public bool HasPendingState()
        {
            return _nextState != null;
        }

        // The pending (else current) state's minimum priority is at most the given one.
        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = _nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        // Switches at the next FixedUpdate, whatever the current state's priority.
        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null)
            {
                return;
            }
            newNextState.outer = this;
            _nextState = newNextState;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public void SetNextStateToMain()
        {
            EntityState main = EntityStateCatalog.InstantiateState(mainStateType);
            SetNextState(main ?? new Idle());
        }

        // Switches now: OnExit of the old state, then OnEnter of the new one.
        public void SetState(EntityState newState)
        {
            if (newState == null)
            {
                return;
            }
            _nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            // Every entered state is logged to HostLoop.States here, which RoR2's machine does not
            // do.
            HostLoop.States.Add((gameObject, customName, newState.GetType().Name));
            newState.OnEnter();
        }

        private void Start()
        {
            if (state != null || _nextState != null)
            {
                return;
            }
            EntityState initial = EntityStateCatalog.InstantiateState(initialStateType)
                ?? EntityStateCatalog.InstantiateState(mainStateType)
                ?? new Idle();
            SetState(initial);
        }

        private void FixedUpdate()
        {
            if (_nextState != null)
            {
                SetState(_nextState);
            }
            if (state == null)
            {
                return;
            }
            state.fixedAge += Time.fixedDeltaTime;
            state.FixedUpdate();
        }

        private void Update()
        {
            if (state == null)
            {
                return;
            }
            state.age += Time.deltaTime;
            state.Update();
        }

        private void OnDestroy()
        {
            EntityState old = state;
            state = null;
            _nextState = null;
            old?.OnExit();
        }
    }
}
