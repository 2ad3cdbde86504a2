// Stand-in for RoR2's SkinDef and SkinDefParams: a skin's object activations and renderer infos, kept as paths under its model root.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class SkinDefParams : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

    }

    public class SkinDef : ScriptableObject
    {
        // An activation by the object's path under the root ("" is the root itself).
        [Serializable]
        public struct GameObjectActivationTemplate
        {
            public string path;
            public bool shouldActivate;
        }

        [Serializable]
        public struct RendererInfoTemplate
        {
            public string path;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public string nameToken;
        public SkinDef[] baseSkins = Array.Empty<SkinDef>();
        public GameObjectActivationTemplate[] gameObjectActivationTemplates = Array.Empty<GameObjectActivationTemplate>();
        public RendererInfoTemplate[] rendererInfoTemplates = Array.Empty<RendererInfoTemplate>();

        // Stand-in only: the path of an object under the root, "" for the root, null when it is not under it.
        public static string GetPath(Transform root, Transform target)
        {
            if (!root || !target)
            {
                return null;
            }
            var names = new List<string>();
            for (Transform t = target; t; t = t.parent)
            {
                if (t == root)
                {
                    names.Reverse();
                    return string.Join("/", names);
                }
                names.Add(t.name);
            }
            return null;
        }

        // Stand-in only: the object at a path made by GetPath.
        public static Transform Resolve(Transform root, string path)
        {
            if (!root || path == null)
            {
                return null;
            }
            return path.Length == 0 ? root : root.Find(path);
        }

        // Base skins first, then this skin's activations and renderer infos, on the given model (a copy of the root, or the root).
        public void Apply(GameObject modelObject)
        {
            if (!modelObject)
            {
                return;
            }
            foreach (SkinDef baseSkin in baseSkins ?? Array.Empty<SkinDef>())
            {
                if (baseSkin && baseSkin != this)
                {
                    baseSkin.Apply(modelObject);
                }
            }
            Transform root = modelObject.transform;
            foreach (GameObjectActivationTemplate activation in gameObjectActivationTemplates)
            {
                Transform target = Resolve(root, activation.path);
                if (target)
                {
                    target.gameObject.SetActive(activation.shouldActivate);
                }
            }
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            if (model && rendererInfoTemplates.Length > 0)
            {
                var infos = new List<CharacterModel.RendererInfo>();
                foreach (RendererInfoTemplate template in rendererInfoTemplates)
                {
                    Transform target = Resolve(root, template.path);
                    Renderer renderer = target ? target.GetComponent<Renderer>() : null;
                    if (!renderer)
                    {
                        continue;
                    }
                    infos.Add(new CharacterModel.RendererInfo
                    {
                        renderer = renderer,
                        defaultMaterial = template.defaultMaterial,
                        defaultShadowCastingMode = template.defaultShadowCastingMode,
                        ignoreOverlays = template.ignoreOverlays
                    });
                }
                model.baseRendererInfos = infos.ToArray();
            }
        }
    }
}
