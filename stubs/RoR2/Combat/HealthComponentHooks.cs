// Stand-in for MMHOOK's On.RoR2.HealthComponent: the TakeDamageProcess hook, each handler wrapping the ones added before it.
using System;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public static event hook_TakeDamageProcess TakeDamageProcess;

        // The last handler added runs first; the innermost orig is the real process.
        internal static void RunTakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamageProcess real)
        {
            orig_TakeDamageProcess chain = real;
            if (TakeDamageProcess != null)
            {
                foreach (Delegate handler in TakeDamageProcess.GetInvocationList())
                {
                    hook_TakeDamageProcess hook = (hook_TakeDamageProcess)handler;
                    orig_TakeDamageProcess next = chain;
                    chain = (s, d) => hook(next, s, d);
                }
            }
            chain(self, damageInfo);
        }
    }
}
