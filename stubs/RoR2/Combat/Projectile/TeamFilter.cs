// Stand-in for RoR2's TeamFilter: the team a projectile fights for (set from its owner when fired).
using UnityEngine;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
