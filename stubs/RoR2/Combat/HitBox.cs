// Stand-in for RoR2's HitBox and HitBoxGroup: a hitbox is its transform's box (centred, lossyScale as full size).
using UnityEngine;

namespace RoR2
{
    public class HitBox : MonoBehaviour
    {
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }
}
