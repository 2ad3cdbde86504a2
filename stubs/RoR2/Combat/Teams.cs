// Stand-in for RoR2's teams (TeamIndex, TeamMask, TeamComponent): which side an object is on.
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2,
        /// <summary>
        /// Indices 3 and 4 have no names in this stub, unlike RoR2, where they are Lunar and Void.
        /// TeamMask.all still sets all five bits.
        /// </summary>
        Count = 5
    }

    public struct TeamMask
    {
        public byte a;

        public static readonly TeamMask all = new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };

        public bool HasTeam(TeamIndex teamIndex)
        {
            return teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count)
            {
                a &= (byte)~(1 << (int)teamIndex);
            }
        }

        // Every team but the given one.
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject)
            {
                return TeamIndex.None;
            }
            TeamComponent team = gameObject.GetComponent<TeamComponent>();
            return team ? team.teamIndex : TeamIndex.None;
        }
    }
}
