// Stand-in for RoR2's EntityStates.SerializableEntityStateType: a state type kept as its name, so it survives Instantiate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EntityStates
{
    [Serializable]
    public struct SerializableEntityStateType
    {
        // Types seen by the constructor, for names Type.GetType cannot resolve (an assembly loaded from elsewhere).
        private static readonly Dictionary<string, Type> _known = new Dictionary<string, Type>();

        [SerializeField]
        private string _typeName;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = null;
            this.stateType = stateType;
        }

        // Null unless the name resolves to a subclass of EntityState.
        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName))
                {
                    return null;
                }
                Type type;
                lock (_known)
                {
                    _known.TryGetValue(_typeName, out type);
                }
                type = type ?? Type.GetType(_typeName);
                return type != null && typeof(EntityState).IsAssignableFrom(type) ? type : null;
            }
            set
            {
                if (value == null || !typeof(EntityState).IsAssignableFrom(value))
                {
                    _typeName = null;
                    return;
                }
                _typeName = value.AssemblyQualifiedName;
                lock (_known)
                {
                    _known[_typeName] = value;
                }
            }
        }

        public override string ToString() => stateType != null ? stateType.Name : "(none)";
    }
}
