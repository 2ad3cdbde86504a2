// Stand-in for RoR2's buffs (BuffDef, BuffIndex, BuffCatalog, RoR2Content.Buffs): definitions indexed in registration order.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Only None is defined here; RoR2 fills indices through its BuffCatalog at content load rather
    /// than by a Register call.
    /// </summary>
    public enum BuffIndex
    {
        None = -1
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Color buffColor = Color.white;
        public Sprite iconSprite;

        // Set by BuffCatalog.Register.
        public BuffIndex buffIndex = BuffIndex.None;
    }

    // Catalogs survive HostLoop.Reset: indices stay as registered.
    public static class BuffCatalog
    {
        private static readonly List<BuffDef> _buffDefs = new List<BuffDef>();

        public static int buffCount => _buffDefs.Count;

        // Gives the def the next index; a def already registered keeps its index.
        public static BuffIndex Register(BuffDef buffDef)
        {
            if (buffDef == null)
            {
                return BuffIndex.None;
            }
            int existing = (int)buffDef.buffIndex;
            if (existing >= 0 && existing < _buffDefs.Count && ReferenceEquals(_buffDefs[existing], buffDef))
            {
                return buffDef.buffIndex;
            }
            _buffDefs.Add(buffDef);
            buffDef.buffIndex = (BuffIndex)(_buffDefs.Count - 1);
            return buffDef.buffIndex;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < _buffDefs.Count ? _buffDefs[i] : null;
        }
    }

    /// <summary>
    /// RoR2 loads these defs from its content pack at startup. Here all three are created, named
    /// and registered on first access to any of the properties.
    /// </summary>
    public static class RoR2Content
    {
        public static class Buffs
        {
            private static BuffDef _armorBoost;
            private static BuffDef _weak;
            private static BuffDef _pulverized;

            // +200 armor.
            public static BuffDef ArmorBoost { get { Create(); return _armorBoost; } }

            // -30 armor, -40% move speed and damage.
            public static BuffDef Weak { get { Create(); return _weak; } }

            // -60 armor.
            public static BuffDef Pulverized { get { Create(); return _pulverized; } }

            // True once the three defs exist (CharacterBody reads them without creating them).
            internal static bool created => (object)_armorBoost != null;

            private static void Create()
            {
                if (created)
                {
                    return;
                }
                _armorBoost = Make("bdArmorBoost", false, false);
                _weak = Make("bdWeak", false, true);
                _pulverized = Make("bdPulverized", false, true);
            }

            private static BuffDef Make(string name, bool canStack, bool isDebuff)
            {
                BuffDef def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = name;
                def.canStack = canStack;
                def.isDebuff = isDebuff;
                BuffCatalog.Register(def);
                return def;
            }
        }
    }
}
