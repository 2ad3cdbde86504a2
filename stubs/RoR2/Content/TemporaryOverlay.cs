// Stand-in for RoR2's TemporaryOverlayManager and TemporaryOverlayInstance: an overlay material put on a CharacterModel.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class TemporaryOverlayInstance
    {
        public Material originalMaterial;
        public bool animateShaderAlpha;
        public float duration = 1f;
        public bool destroyComponentOnEnd;
        public bool destroyObjectOnEnd;

        private CharacterModel _targetCharacterModel;

        public void AddToCharacterModel(CharacterModel characterModel)
        {
            if (!characterModel || _targetCharacterModel == characterModel)
            {
                return;
            }
            RemoveFromCharacterModel();
            _targetCharacterModel = characterModel;
            if (originalMaterial)
            {
                characterModel.activeOverlays.Add(originalMaterial);
            }
        }

        public void RemoveFromCharacterModel()
        {
            if ((object)_targetCharacterModel != null)
            {
                _targetCharacterModel.activeOverlays.Remove(originalMaterial);
            }
            _targetCharacterModel = null;
        }

        public void Destroy()
        {
            RemoveFromCharacterModel();
            TemporaryOverlayManager.Remove(this);
        }
    }

    public static class TemporaryOverlayManager
    {
        private static readonly List<TemporaryOverlayInstance> _instances = new List<TemporaryOverlayInstance>();

        static TemporaryOverlayManager()
        {
            HostLoop.Resetting += () => _instances.Clear();
        }

        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject)
        {
            var instance = new TemporaryOverlayInstance();
            _instances.Add(instance);
            return instance;
        }

        internal static void Remove(TemporaryOverlayInstance instance)
        {
            _instances.Remove(instance);
        }
    }
}
