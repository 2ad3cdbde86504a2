// Stand-in for RoR2's RoR2.UI.CrosshairUtils: crosshair override requests, kept until disposed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public static class CrosshairUtils
    {
        public enum OverridePriority
        {
            Sprint,
            Skill,
            PrioritySkill
        }

        public class OverrideRequest : IDisposable
        {
            public readonly CharacterBody body;
            public readonly GameObject prefab;
            public readonly OverridePriority priority;

            internal OverrideRequest(CharacterBody body, GameObject prefab, OverridePriority priority)
            {
                this.body = body;
                this.prefab = prefab;
                this.priority = priority;
            }

            public bool disposed { get; private set; }

            public void Dispose()
            {
                disposed = true;
                _requests.Remove(this);
            }
        }

        private static readonly List<OverrideRequest> _requests = new List<OverrideRequest>();

        static CrosshairUtils()
        {
            HostLoop.Resetting += () => _requests.Clear();
        }

        // Stand-in only: the live requests, oldest first.
        public static IReadOnlyList<OverrideRequest> requests => _requests;

        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority)
        {
            var request = new OverrideRequest(body, crosshairPrefab, priority);
            _requests.Add(request);
            return request;
        }

        // Stand-in only: the crosshair the body shows now (highest priority, newest first), or null for its own.
        public static GameObject GetCrosshairOverride(CharacterBody body)
        {
            OverrideRequest best = null;
            foreach (OverrideRequest request in _requests)
            {
                if (request.body == body && (best == null || request.priority >= best.priority))
                {
                    best = request;
                }
            }
            return best?.prefab;
        }
    }
}
