/*
 * Draws a rage bar above the player's health bar on every HUD. A static hook attaches one instance
 * of this component to each HUD as it wakes. Each frame, Update builds the bar on first use, which
 * happens once the HUD's health bar exists. It then reads the ElronixRageController on the HUD's
 * target body. It shows or hides the bar depending on whether that controller exists, and
 * refreshes the fill amount, colour, threshold tick and label from the controller's rage values.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DordaRio.Components
{
    public sealed class ElronixRageHud : MonoBehaviour
    {
        private HUD _hud;

        private GameObject  _barRoot;
        private Image       _fill;
        private RectTransform _thresholdTick;
        private TextMeshProUGUI _label;

        /// <summary>
        /// Must be called once during setup, because every call adds another handler to HUD.Awake.
        /// </summary>
        public static void InitHook()
        {
            On.RoR2.UI.HUD.Awake += HUD_Awake;
        }

        private static void HUD_Awake(On.RoR2.UI.HUD.orig_Awake orig, HUD self)
        {
            // The original Awake runs first so the HUD is fully set up before the component is
            // attached. The GetComponent check keeps a HUD from ever getting a second copy.
            orig(self);

            if (self && !self.GetComponent<ElronixRageHud>())
            {
                ElronixRageHud h = self.gameObject.AddComponent<ElronixRageHud>();
                h._hud = self;
            }
        }

        /// <summary>
        /// Builds the bar lazily and only once. Until the HUD and its health bar exist, it returns
        /// without building anything, so Update simply retries on later frames.
        /// </summary>
        private void EnsureUI()
        {
            if (_barRoot) return;
            if (!_hud || !_hud.healthBar) return;

            Transform parent = _hud.healthBar.transform.parent;

            _barRoot = new GameObject("ElronixRageBar", typeof(RectTransform));
            _barRoot.transform.SetParent(parent, false);

            RectTransform rt = (RectTransform)_barRoot.transform;
            // The bar spans the full width of the health bar's parent and is anchored to its top
            // edge. With the pivot at the bottom, the bar's lower edge sits 6 px above that edge
            // and the bar is 18 px tall.
            rt.anchorMin        = new Vector2(0f, 1f);
            rt.anchorMax        = new Vector2(1f, 1f);
            rt.pivot            = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, 6f);
            rt.sizeDelta        = new Vector2(0f, 18f);

            Image bg = _barRoot.AddComponent<Image>();
            bg.color = new Color(0.08f, 0.04f, 0.04f, 0.78f);

            GameObject fill = new GameObject("Fill", typeof(RectTransform));
            fill.transform.SetParent(_barRoot.transform, false);
            RectTransform frt = (RectTransform)fill.transform;
            frt.anchorMin = Vector2.zero;
            frt.anchorMax = Vector2.one;
            // The fill is inset 2 px on each side so the dark background shows as a border around
            // it.
            frt.offsetMin = new Vector2(2f, 2f);
            frt.offsetMax = new Vector2(-2f, -2f);

            _fill = fill.AddComponent<Image>();
            _fill.type        = Image.Type.Filled;
            _fill.fillMethod  = Image.FillMethod.Horizontal;
            _fill.color       = new Color(0.92f, 0.36f, 0.14f, 0.95f);

            // The tick is 2 px wide and marks where the base rage maximum falls on the bar. It
            // starts hidden, and Update places it.
            GameObject tick = new GameObject("BerserkTick", typeof(RectTransform));
            tick.transform.SetParent(_barRoot.transform, false);
            _thresholdTick = (RectTransform)tick.transform;
            _thresholdTick.anchorMin = new Vector2(1f, 0f);
            _thresholdTick.anchorMax = new Vector2(1f, 1f);
            _thresholdTick.pivot     = new Vector2(0.5f, 0.5f);
            _thresholdTick.sizeDelta = new Vector2(2f, 0f);
            Image tickImg = tick.AddComponent<Image>();
            tickImg.color = new Color(1f, 0.85f, 0.35f, 0.95f);
            tick.SetActive(false);

            GameObject lab = new GameObject("Label", typeof(RectTransform));
            lab.transform.SetParent(_barRoot.transform, false);
            RectTransform lrt = (RectTransform)lab.transform;
            lrt.anchorMin = Vector2.zero;
            lrt.anchorMax = Vector2.one;
            lrt.offsetMin = Vector2.zero;
            lrt.offsetMax = Vector2.zero;

            _label = lab.AddComponent<TextMeshProUGUI>();
            _label.fontSize  = 13f;
            _label.alignment = TextAlignmentOptions.Center;
            _label.color     = Color.white;
            _label.fontStyle = FontStyles.Bold;

            // The bar stays hidden until Update finds a body that has a rage controller.
            _barRoot.SetActive(false);
        }

        private void Update()
        {
            if (!_hud) return;

            EnsureUI();
            if (!_barRoot) return;

            CharacterBody body = _hud.targetBodyObject
                ? _hud.targetBodyObject.GetComponent<CharacterBody>()
                : null;

            ElronixRageController rage = body ? body.GetComponent<ElronixRageController>() : null;
            // When the targeted body has no rage controller, the bar is hidden and nothing else is
            // updated.
            if (rage == null)
            {
                if (_barRoot.activeSelf) _barRoot.SetActive(false);
                return;
            }

            if (!_barRoot.activeSelf) _barRoot.SetActive(true);

            int cur = rage.Rage;
            // The cap is never below BaseMaxRage, so the fill fraction is measured against at
            // least the base maximum. For example, 75 rage against a cap of 150 gives a fill of
            // 0.5.
            int cap = Mathf.Max(ElronixRageController.BaseMaxRage, rage.CurrentMaxRage);
            bool full = rage.IsMaxRage;
            bool isAbsoluteCap = rage.IsRageCapped;

            _fill.fillAmount = Mathf.Clamp01((float)cur / cap);

            // The absolute cap takes priority over plain full rage. Both states pulse between two
            // reds using PingPong, which goes 0→1→0 every 2/speed seconds: about 0.4 s when capped
            // and about 0.57 s when full.
            if (isAbsoluteCap)
            {
                float pulse = Mathf.PingPong(Time.time * 5f, 1f);
                _fill.color = Color.Lerp(
                    new Color(0.95f, 0.10f, 0.08f, 1f),
                    new Color(1f, 0.30f, 0.10f, 1f),
                    pulse);
            }
            else if (full)
            {
                float pulse = Mathf.PingPong(Time.time * 3.5f, 1f);
                _fill.color = Color.Lerp(
                    new Color(0.95f, 0.18f, 0.12f, 1f),
                    new Color(1f, 0.48f, 0.14f, 1f),
                    pulse);
            }
            else
            {
                _fill.color = new Color(0.92f, 0.40f, 0.14f, 0.95f);
            }

            if (_thresholdTick)
            {
                // The tick only appears when the cap has been raised above the base maximum. It
                // then sits at base/cap along the bar; with a base of 100 and a cap of 150, that
                // is about 0.67 of the width.
                bool tickVisible = cap > ElronixRageController.BaseMaxRage;
                if (_thresholdTick.gameObject.activeSelf != tickVisible) _thresholdTick.gameObject.SetActive(tickVisible);

                if (tickVisible)
                {
                    float t = Mathf.Clamp01(ElronixRageController.BaseMaxRage / (float)cap);
                    _thresholdTick.anchorMin = new Vector2(t, 0f);
                    _thresholdTick.anchorMax = new Vector2(t, 1f);
                    // Zeroing the anchored position keeps the tick centred exactly on its moving
                    // anchor.
                    _thresholdTick.anchoredPosition = Vector2.zero;
                }
            }

            float aoeMul = rage.GetAoeMultiplier();
            // The label follows the same priority as the colour: the absolute cap first, then full
            // rage, then the normal count.
            string stateSuffix = isAbsoluteCap
                ? $"MAX BERSERK ({cur}/{cap})"
                : full
                    ? $"BERSERK +15% AS ({cur}/{cap})"
                    : $"RAGE {cur}/{cap} (+15% AS)";
            _label.text = $"{stateSuffix}  |  AOE {aoeMul:0.00}x";
        }
    }
}
