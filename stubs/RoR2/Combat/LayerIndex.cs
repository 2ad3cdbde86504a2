// Stand-in for RoR2's LayerIndex: the game's physics layer numbers and their masks.
using UnityEngine;

namespace RoR2
{
    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex(11);
        public static readonly LayerIndex entityPrecise = new LayerIndex(13);
        public static readonly LayerIndex projectile = new LayerIndex(14);

        private readonly int _intVal;

        private LayerIndex(int layer)
        {
            _intVal = layer;
        }

        public int intVal => _intVal;

        public LayerMask mask => (LayerMask)(1 << _intVal);
    }
}
