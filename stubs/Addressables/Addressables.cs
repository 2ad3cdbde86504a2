// Stand-in for Unity's Addressables: the game's assets by key, built in code (one cached asset per key; unknown keys give null).
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public const string StandardShaderName = "RoR2/Base/Shaders/HGStandard.shader";

        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        /// <summary>
        /// In this stub the asset is built synchronously and the handle is already complete.
        /// Unity's Addressables loads in the background until it is awaited, for example with
        /// WaitForCompletion.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            Object asset = Load(key as string);
            TObject result = asset is TObject typed ? typed : default;
            return new AsyncOperationHandle<TObject>(result);
        }

        private static Object Load(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            if (_cache.TryGetValue(key, out Object cached) && cached)
            {
                return cached;
            }
            Object asset = Build(key);
            if (asset)
            {
                _cache[key] = asset;
            }
            return asset;
        }

        private static Object Build(string key)
        {
            string extension = Path.GetExtension(key);
            string fileName = Path.GetFileNameWithoutExtension(key);
            switch (extension)
            {
                case ".mat":
                    return GamePrefabs.StandardMaterial(fileName);
                case ".shader":
                    return Shader.Find(key);
                case ".prefab":
                    return GamePrefabs.Build(key, fileName);
                default:
                    return null;
            }
        }
    }
}
