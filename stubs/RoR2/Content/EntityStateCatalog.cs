// Stand-in for RoR2's EntityStateCatalog: makes a state instance from its type.
using System;
using EntityStates;

namespace RoR2
{
    public static class EntityStateCatalog
    {
        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType))
            {
                return null;
            }
            // Unlike the game, this stub applies no configured field values to the new state.
            return (EntityState)Activator.CreateInstance(stateType);
        }

        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType)
        {
            return InstantiateState(serializableStateType.stateType);
        }
    }
}
