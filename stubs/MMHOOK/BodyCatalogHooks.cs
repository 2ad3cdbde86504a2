// Stand-in for MMHOOK's On.RoR2.BodyCatalog: hooks around BodyCatalog.Init; each new hook wraps the chain so far.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class BodyCatalog
    {
        public delegate System.Collections.IEnumerator orig_Init();

        public delegate System.Collections.IEnumerator hook_Init(orig_Init orig);

        private static readonly List<hook_Init> _initHooks = new List<hook_Init>();

        public static event hook_Init Init
        {
            add
            {
                if (value != null)
                {
                    _initHooks.Add(value);
                }
            }
            remove
            {
                _initHooks.Remove(value);
            }
        }

        // Stand-in only: the hooked method, the newest hook outermost and the real method innermost.
        internal static orig_Init BuildChain(orig_Init real)
        {
            orig_Init chain = real;
            foreach (hook_Init hook in _initHooks.ToArray())
            {
                orig_Init inner = chain;
                hook_Init h = hook;
                chain = () => h(inner);
            }
            return chain;
        }
    }
}
