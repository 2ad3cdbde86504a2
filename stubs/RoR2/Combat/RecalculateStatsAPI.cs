// Stand-in for R2API's RecalculateStatsAPI: GetStatCoefficients, raised by CharacterBody.RecalculateStats with the args it applies.
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        // Only the fields CharacterBody applies: additive ones start at 0, *TotalMult ones at 1.
        public class StatHookEventArgs
        {
            // attackSpeed = level attack speed * (1 + attackSpeedMultAdd).
            public float attackSpeedMultAdd;
            // damage *= damageTotalMult.
            public float damageTotalMult = 1f;
            // moveSpeed *= (1 + moveSpeedMultAdd) * moveSpeedTotalMult.
            public float moveSpeedMultAdd;
            public float moveSpeedTotalMult = 1f;
        }

        public static event StatHookEventHandler GetStatCoefficients;

        internal static void RaiseGetStatCoefficients(CharacterBody sender, StatHookEventArgs args)
        {
            GetStatCoefficients?.Invoke(sender, args);
        }
    }
}
