// Stand-in for BepInEx's BaseUnityPlugin and PluginInfo: a plugin component that knows its DLL and has a console logger.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }

        // The plugin's DLL.
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private PluginInfo _info;
        private ManualLogSource _logger;

        public PluginInfo Info
        {
            get
            {
                if (_info == null)
                {
                    Type type = GetType();
                    _info = new PluginInfo
                    {
                        Metadata = type.GetCustomAttribute<BepInPlugin>(),
                        Location = type.Assembly.Location
                    };
                }
                return _info;
            }
        }

        // Named after the plugin's BepInPlugin name (else its type).
        protected ManualLogSource Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new ManualLogSource(Info.Metadata?.Name ?? GetType().Name);
                }
                return _logger;
            }
        }
    }
}
