// Stand-in for RoR2's ModelLocator: where a body's model and model base are.
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
        public bool dontReleaseModelOnDeath;
        public bool autoUpdateModelTransform = true;
        public bool noCorpse;
    }
}
