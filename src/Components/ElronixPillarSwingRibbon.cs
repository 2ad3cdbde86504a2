using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DordaRio.Components
{
    /// <summary>
    /// The swing trail behind the pillar. It sits on the anchor under R_Weapon; the animator calls
    /// SampleFrame after each pose, so a sample always sees the pillar where it is drawn. The
    /// ribbon lives in world space on its own root object, so body motion does not drag it along.
    /// </summary>
    public sealed class ElronixPillarSwingRibbon : MonoBehaviour
    {
        // Half the segment's length in world units at widthMult 1, along the anchor's up axis.
        private const float BaseHalfWidth = 1.1f;
        private const float SampleLifetime = 0.24f;
        private const int MaxSamples = 40;

        private struct Sample
        {
            public Vector3 A;
            public Vector3 B;
            public float Age;
        }

        private readonly List<Sample> _samples = new List<Sample>();
        private bool _emitting;
        private float _widthMult = 1f;
        private GameObject _ribbonObj;
        private Mesh _mesh;

        public void SetEmitting(bool active, float widthMult = 1f)
        {
            _emitting = active;
            _widthMult = Mathf.Max(0.1f, widthMult);
        }

        public void SampleFrame()
        {
            float dt = Time.deltaTime;
            for (int i = _samples.Count - 1; i >= 0; i--)
            {
                var s = _samples[i];
                s.Age += dt;
                if (s.Age >= SampleLifetime) _samples.RemoveAt(i);
                else _samples[i] = s;
            }

            if (_emitting)
            {
                Vector3 axis = transform.rotation * Vector3.up * (BaseHalfWidth * _widthMult);
                Vector3 center = transform.position;
                _samples.Add(new Sample { A = center - axis, B = center + axis, Age = 0f });
                if (_samples.Count > MaxSamples) _samples.RemoveAt(0);
            }

            // Nothing was ever emitted: no ribbon object is made, so the menu model and an idle
            // body never carry one.
            if (_samples.Count == 0 && !_ribbonObj) return;
            RebuildMesh();
        }

        private void RebuildMesh()
        {
            if (!_ribbonObj)
            {
                _ribbonObj = new GameObject("ElronixPillarRibbon");
                _mesh = new Mesh();
                _mesh.name = "ElronixPillarRibbonMesh";
                _ribbonObj.AddComponent<MeshFilter>().sharedMesh = _mesh;
                var mr = _ribbonObj.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = ShadowCastingMode.Off;
                mr.receiveShadows = false;
                // A copy of the shared streak material, tinted like pillar dust.
                var mat = new Material(DordaRio.Content.ElronixVFX.GetWindStreakMaterial());
                mat.color = new Color(0.92f, 0.84f, 0.72f, 0.55f);
                mr.sharedMaterial = mat;
            }

            int count = _samples.Count;
            var verts = new Vector3[count * 2];
            var uvs = new Vector2[count * 2];
            var tris = new int[Mathf.Max(0, count - 1) * 6];
            for (int i = 0; i < count; i++)
            {
                // Older samples pinch toward their middle, so the tail thins out as it fades.
                var s = _samples[i];
                float life = 1f - s.Age / SampleLifetime;
                Vector3 mid = (s.A + s.B) * 0.5f;
                Vector3 half = (s.B - s.A) * (0.5f * life);
                verts[i * 2] = mid - half;
                verts[i * 2 + 1] = mid + half;
                uvs[i * 2] = new Vector2(1f - life, 0f);
                uvs[i * 2 + 1] = new Vector2(1f - life, 1f);
                if (i < count - 1)
                {
                    int ti = i * 6, vi = i * 2;
                    tris[ti] = vi; tris[ti + 1] = vi + 2; tris[ti + 2] = vi + 1;
                    tris[ti + 3] = vi + 2; tris[ti + 4] = vi + 3; tris[ti + 5] = vi + 1;
                }
            }
            // Cleared first: Unity refuses vertices that old triangles still index past.
            _mesh.Clear();
            _mesh.vertices = verts;
            _mesh.uv = uvs;
            _mesh.triangles = tris;
            _mesh.RecalculateBounds();
        }

        private void OnDestroy()
        {
            // The ribbon is not under the body, so it has to go with it.
            if (_ribbonObj) Destroy(_ribbonObj);
        }
    }
}
