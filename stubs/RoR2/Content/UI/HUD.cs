// Stand-in for RoR2's RoR2.UI.HUD: the player's HUD, whose Awake (run through the On.RoR2.UI.HUD.Awake hooks) builds a health bar.
using UnityEngine;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public HealthBar healthBar;

        // The body the HUD shows.
        public GameObject targetBodyObject { get; set; }

        private void Awake()
        {
            global::On.RoR2.UI.HUD.InvokeAwake(this, AwakeCore);
        }

        // The real Awake: a health bar on a child of a bottom-left cluster.
        private static void AwakeCore(HUD self)
        {
            if (self.healthBar)
            {
                return;
            }
            var container = new GameObject("MainContainer", typeof(RectTransform));
            container.transform.SetParent(self.transform, false);
            var cluster = new GameObject("BottomLeftCluster", typeof(RectTransform));
            cluster.transform.SetParent(container.transform, false);
            var bar = new GameObject("HealthBar", typeof(RectTransform));
            bar.transform.SetParent(cluster.transform, false);
            self.healthBar = bar.AddComponent<HealthBar>();
        }
    }
}
