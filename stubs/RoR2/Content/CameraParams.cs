// Stand-in for RoR2's CameraTargetParams, CharacterCameraParams and CharacterCameraParamsData: camera settings, held only.
using UnityEngine;

namespace RoR2
{
    public struct CharacterCameraParamsData
    {
        public float minPitch;
        public float maxPitch;
        public float wallCushion;
        public float pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }
}
