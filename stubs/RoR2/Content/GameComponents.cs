// Stand-in for game components that the game prefabs carry and the mod strips by type name (Croco's damage-type controller, an effect's sound).
using UnityEngine;

namespace RoR2
{
    // On CrocoBody; the mod removes every MonoBehaviour whose type name contains "Croco".
    public class CrocoDamageTypeController : MonoBehaviour
    {
    }

    // On the game's effect prefabs: plays its sound when the effect starts (the mod strips "Sound" components).
    public class EffectStartSound : MonoBehaviour
    {
        public string soundString;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundString))
            {
                Util.PlaySound(soundString, gameObject);
            }
        }
    }
}
