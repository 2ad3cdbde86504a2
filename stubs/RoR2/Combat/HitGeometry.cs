// Stand-in-only helper for the attacks and projectiles: overlap of convex shapes through alternating closest points, and the hurtboxes they may hit.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    internal static class HitGeometry
    {
        private const float Tolerance = 1e-3f;

        // The point of an oriented box (centre, rotation, half extents) nearest to the given point.
        public static Vector3 ClosestPointOnBox(Vector3 point, Vector3 centre, Quaternion rotation, Vector3 halfExtents)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - centre);
            local = new Vector3(
                Mathf.Clamp(local.x, -halfExtents.x, halfExtents.x),
                Mathf.Clamp(local.y, -halfExtents.y, halfExtents.y),
                Mathf.Clamp(local.z, -halfExtents.z, halfExtents.z));
            return centre + rotation * local;
        }

        // Two convex shapes, each given by its closest-point function, touch when alternating projections
        // meet (von Neumann): the sequence reaches a common point when they overlap, else the nearest pair.
        public static bool Touch(Func<Vector3, Vector3> closestA, Func<Vector3, Vector3> closestB, Vector3 start, out Vector3 pointOnA)
        {
            Vector3 b = start;
            pointOnA = closestA(b);
            for (int i = 0; i < 64; i++)
            {
                Vector3 nextB = closestB(pointOnA);
                if ((nextB - pointOnA).sqrMagnitude <= Tolerance * Tolerance)
                {
                    return true;
                }
                if ((nextB - b).sqrMagnitude <= 1e-10f)
                {
                    return false;
                }
                b = nextB;
                pointOnA = closestA(b);
            }
            return (closestB(pointOnA) - pointOnA).sqrMagnitude <= Tolerance * Tolerance;
        }

        public static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        // Enabled scene hurtboxes whose HealthComponent is alive: what the attacks and BullseyeSearch look through.
        public static List<HurtBox> LiveHurtBoxes()
        {
            List<HurtBox> live = new List<HurtBox>();
            foreach (HurtBox hurtBox in HostLoop.Live<HurtBox>())
            {
                HealthComponent health = hurtBox.healthComponent;
                if (hurtBox.enabled && health && health.alive)
                {
                    live.Add(hurtBox);
                }
            }
            return live;
        }

        // The live hurtboxes an attack may hit, by the attacker filtering and team rules the attacks share.
        public static List<HurtBox> Targets(GameObject attacker, TeamIndex attackerTeam, AttackerFiltering filtering)
        {
            return LiveHurtBoxes().FindAll(hurtBox => CanHit(hurtBox.healthComponent, attacker, attackerTeam, filtering));
        }

        private static bool CanHit(HealthComponent target, GameObject attacker, TeamIndex attackerTeam, AttackerFiltering filtering)
        {
            bool isSelf = attacker && target.gameObject == attacker;
            if (isSelf)
            {
                return filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.AlwaysHitSelf;
            }
            return TeamComponent.GetObjectTeam(target.gameObject) != attackerTeam || attackerTeam == TeamIndex.None;
        }
    }
}
