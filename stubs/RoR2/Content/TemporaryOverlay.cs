// Stand-in for RoR2's TemporaryOverlayManager and TemporaryOverlayInstance: an overlay material put on a CharacterModel.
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
        }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject)
        {
            // The gameObject is ignored, and nothing here counts down duration. The overlay stays
            // until it is removed, unlike RoR2, whose manager ends it.
            return new TemporaryOverlayInstance();
        }
    }
}
