// Stand-in for MMHOOK's On.RoR2.UI.HUD: hooks around HUD.Awake; each new hook wraps the chain so far.
using System.Collections.Generic;

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Awake(global::RoR2.UI.HUD self);

        public delegate void hook_Awake(orig_Awake orig, global::RoR2.UI.HUD self);

        private static readonly List<hook_Awake> _awakeHooks = new List<hook_Awake>();

        public static event hook_Awake Awake
        {
            add
            {
                if (value != null)
                {
                    _awakeHooks.Add(value);
                }
            }
            remove
            {
                _awakeHooks.Remove(value);
            }
        }

        // Stand-in only: runs the hooked Awake, the newest hook outermost and the real method innermost.
        internal static void InvokeAwake(global::RoR2.UI.HUD self, orig_Awake real)
        {
            orig_Awake chain = real;
            foreach (hook_Awake hook in _awakeHooks.ToArray())
            {
                orig_Awake inner = chain;
                hook_Awake h = hook;
                chain = s => h(inner, s);
            }
            chain(self);
        }
    }
}
