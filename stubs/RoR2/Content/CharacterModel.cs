// Stand-in for RoR2's CharacterModel: a model's renderers and the overlay materials drawn on them (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();

        [SerializeField]
        private SkinnedMeshRenderer mainSkinnedMeshRenderer;

        // Overlay materials currently on the model (TemporaryOverlayInstance adds and removes them).
        public List<Material> activeOverlays { get; } = new List<Material>();
    }
}
