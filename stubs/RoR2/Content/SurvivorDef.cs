// Stand-in for RoR2's SurvivorDef: a survivor's body, menu model and text tokens.
using UnityEngine;

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }
}
