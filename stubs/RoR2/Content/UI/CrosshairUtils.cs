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
            Skill
        }

        public class OverrideRequest : IDisposable
        {
            internal OverrideRequest()
            {
            }

            public void Dispose()
            {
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
            // Body, prefab and priority are ignored: the request is only listed. RoR2 shows the
            // crosshair on the body's HUD.
            var request = new OverrideRequest();
            _requests.Add(request);
            return request;
        }
    }
}
