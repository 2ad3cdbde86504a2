// Stand-in for RoR2's RoR2.UI.HealthBar: the HUD's health bar, showing its source's health (nothing is drawn).
using UnityEngine;

namespace RoR2.UI
{
    public class HealthBar : MonoBehaviour
    {
        public HealthComponent source;

        public float fillFraction => source && source.fullHealth > 0f ? Mathf.Clamp01(source.health / source.fullHealth) : 0f;
    }
}
