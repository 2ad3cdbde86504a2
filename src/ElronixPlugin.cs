/*
 * Bootstraps the survivor mod when BepInEx loads the plugin. Awake finds the asset pack and the
 * Wwise bank in the plugin's own folder, loads the pack, and registers the bank only if the file
 * exists. It then runs the rage controller, rage HUD, VFX and survivor initialisers in a fixed
 * order. The HardDependency attributes make BepInEx skip this plugin unless every listed R2API
 * module is installed.
 */
using System.IO;
using BepInEx;
using R2API.Networking;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.Content;

namespace DordaRio
{
    /// <summary>Elronix, the Headcrusher Risk of Rain 2 survivor mod.</summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.skills", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.skins", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public sealed class ElronixPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The BepInPlugin attribute uses this GUID as the plugin's identity, so other plugins that
        /// declare a dependency on this mod must use this exact string.
        /// </summary>
        public const string PluginGUID = "com.user.DordaRio";
        public const string PluginName = "Elronix the Headcrusher";
        public const string PluginVersion = "1.4.0";

        private void Awake()
        {
            // Info.Location is the path of the plugin DLL, so both data files must sit in the same
            // folder as the DLL.
            var dir         = Path.GetDirectoryName(Info.Location);
            var assetPath   = Path.Combine(dir, "ElronixAssets.zpak");
            var soundPath   = Path.Combine(dir, "ElronixBank.bnk");

            Logger.LogInfo($"Loading ElronixAssets.zpak from {assetPath}");
            // Loaded before anything else because the skill states look up their animation clips
            // in ElronixAssetPack.PoseClips by name.
            ElronixAssetPack.Load(assetPath);

            // A missing bank only logs a warning. Start-up continues without registering any
            // sounds.
            if (File.Exists(soundPath))
            {
                R2API.SoundAPI.SoundBanks.Add(soundPath);
                Logger.LogInfo($"Registered Wwise SoundBank: {soundPath}");
            }
            else Logger.LogWarning($"ElronixBank.bnk missing at {soundPath}");

            // These initialisers run one after another with no exception handling. If one throws,
            // the ones after it and the final log line never run.
            ElronixRageController.InitStatic();
            ElronixRageHud.InitHook();
            ElronixVFX.Init();
            ElronixSurvivor.Init();
            Logger.LogInfo("Elronix, the Headcrusher initialized.");
        }
    }
}
