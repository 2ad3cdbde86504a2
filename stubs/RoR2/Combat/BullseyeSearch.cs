// Stand-in for RoR2's BullseyeSearch: live bullseye hurtboxes filtered by team, distance and angle, then sorted (no line-of-sight test: no obstacles).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BullseyeSearch
    {
        /// <summary>
        /// Only Distance and Angle exist here; RoR2's SortMode also has None and DistanceAndAngle.
        /// </summary>
        public enum SortMode
        {
            Distance,
            Angle
        }

        private struct Candidate
        {
            public HurtBox hurtBox;
            public float distanceSqr;
            public float dot;
        }

        public TeamMask teamMaskFilter = TeamMask.all;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float minAngleFilter;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        // Held only: the stand-in has no obstacles between bodies.
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;

        private List<Candidate> _candidates = new List<Candidate>();

        public void RefreshCandidates()
        {
            _candidates = new List<Candidate>();
            bool hasDirection = searchDirection.sqrMagnitude > 1e-8f;
            bool useAngle = hasDirection && (minAngleFilter > 0f || maxAngleFilter < 180f);
            Vector3 direction = hasDirection ? searchDirection.normalized : Vector3.zero;
            float minDot = Mathf.Cos(Mathf.Clamp(maxAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            float maxDot = Mathf.Cos(Mathf.Clamp(minAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            foreach (HurtBox hurtBox in HitGeometry.LiveHurtBoxes())
            {
                if (!hurtBox.isBullseye)
                {
                    continue;
                }
                if (!teamMaskFilter.HasTeam(hurtBox.teamIndex))
                {
                    continue;
                }
                Vector3 offset = hurtBox.transform.position - searchOrigin;
                float distanceSqr = offset.sqrMagnitude;
                if (distanceSqr < minDistanceFilter * minDistanceFilter || distanceSqr > maxDistanceFilter * maxDistanceFilter)
                {
                    continue;
                }
                float dot = distanceSqr > 1e-8f && hasDirection
                    ? Vector3.Dot(direction, offset.normalized)
                    : 1f;
                if (useAngle && (dot < minDot || dot > maxDot))
                {
                    continue;
                }
                _candidates.Add(new Candidate { hurtBox = hurtBox, distanceSqr = distanceSqr, dot = dot });
            }

            if (sortMode == SortMode.Distance)
            {
                _candidates = _candidates.OrderBy(c => c.distanceSqr).ToList();
            }
            else if (sortMode == SortMode.Angle)
            {
                _candidates = _candidates.OrderByDescending(c => c.dot).ToList();
            }

            if (filterByDistinctEntity)
            {
                HashSet<HealthComponent> seen = new HashSet<HealthComponent>();
                _candidates.RemoveAll(c => !seen.Add(c.hurtBox.healthComponent));
            }
        }

        // Drops the hurtboxes of the given body object.
        public void FilterOutGameObject(GameObject gameObject)
        {
            _candidates.RemoveAll(c => c.hurtBox.healthComponent.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults()
        {
            List<HurtBox> results = new List<HurtBox>();
            foreach (Candidate candidate in _candidates)
            {
                results.Add(candidate.hurtBox);
            }
            return results;
        }
    }
}
