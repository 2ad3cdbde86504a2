// Stand-in for RoR2's RoR2.UI.HealthBar: the HUD's health bar, showing its source's health (nothing is drawn).
using UnityEngine;

namespace RoR2.UI
{
    public class HealthBar : MonoBehaviour
    {
    }
}
