// Stand-in for R2API's Skins and SkinDefParamsInfo: builds a SkinDef whose object activations are kept as paths under its root.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace R2API
{
    public struct SkinDefParamsInfo
    {
        public string Name;
        public string NameToken;
        public Sprite Icon;
        public GameObject RootObject;
        public SkinDef[] BaseSkins;
        public CharacterModel.RendererInfo[] RendererInfos;
        public SkinDefParams.GameObjectActivation[] GameObjectActivations;
    }

    public static class Skins
    {
        // Objects outside RootObject are left out.
        public static SkinDef CreateNewSkinDef(SkinDefParamsInfo skin)
        {
            // Icon is never copied onto the SkinDef here, unlike R2API, which sets it as the
            // skin's icon.
            SkinDef def = ScriptableObject.CreateInstance<SkinDef>();
            def.name = skin.Name;
            def.nameToken = skin.NameToken;
            def.baseSkins = skin.BaseSkins ?? Array.Empty<SkinDef>();
            Transform root = skin.RootObject ? skin.RootObject.transform : null;

            var activations = new List<SkinDef.GameObjectActivationTemplate>();
            foreach (SkinDefParams.GameObjectActivation activation in skin.GameObjectActivations ?? Array.Empty<SkinDefParams.GameObjectActivation>())
            {
                string path = activation.gameObject ? SkinDef.GetPath(root, activation.gameObject.transform) : null;
                if (path != null)
                {
                    activations.Add(new SkinDef.GameObjectActivationTemplate { path = path, shouldActivate = activation.shouldActivate });
                }
            }
            def.gameObjectActivationTemplates = activations.ToArray();

            var renderers = new List<SkinDef.RendererInfoTemplate>();
            foreach (CharacterModel.RendererInfo info in skin.RendererInfos ?? Array.Empty<CharacterModel.RendererInfo>())
            {
                string path = info.renderer ? SkinDef.GetPath(root, info.renderer.transform) : null;
                if (path != null)
                {
                    renderers.Add(new SkinDef.RendererInfoTemplate
                    {
                        path = path,
                        defaultMaterial = info.defaultMaterial,
                        defaultShadowCastingMode = info.defaultShadowCastingMode,
                        ignoreOverlays = info.ignoreOverlays
                    });
                }
            }
            def.rendererInfoTemplates = renderers.ToArray();
            return def;
        }
    }
}
