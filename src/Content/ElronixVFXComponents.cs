using System;
using UnityEngine;
using RoR2;

namespace DordaRio.Content
{
    /// <summary>
    /// Roar blast sphere: grows to the roar radius and fades, then removes itself. ElronixVFX gives
    /// it a unit sphere mesh and its own copy of the bubble material.
    /// </summary>
    public sealed class ElronixRoarShockBubble : MonoBehaviour
    {
        private float _duration = 0.5f;
        private float _radius = 1f;
        private Color _color = Color.white;
        private float _age;
        private Material _mat;

        public void Init(float duration, float radius, Color color)
        {
            _duration = Mathf.Max(0.05f, duration);
            _radius = radius;
            _color = color;
            var mr = GetComponent<MeshRenderer>();
            _mat = mr ? mr.sharedMaterial : null;
            Apply(0f);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            float t = Mathf.Clamp01(_age / _duration);
            Apply(t);
            if (t >= 1f) Destroy(gameObject);
        }

        private void Apply(float t)
        {
            // Fast out, slow in: the blast front snaps outward and then hangs while it fades.
            float grow = 1f - (1f - t) * (1f - t) * (1f - t);
            transform.localScale = Vector3.one * (_radius * Mathf.Lerp(0.15f, 1f, grow));
            if (!_mat) return;
            var c = _color;
            c.a = _color.a * (1f - t) * (1f - t);
            _mat.SetColor("_TintColor", c);
        }
    }

    /// <summary>
    /// Flat streak ring (spin slashes and roar rings): grows from startScale to endScale, spins
    /// about its own up axis and fades out, then removes itself.
    /// </summary>
    public sealed class ElronixFlatSpinSlash : MonoBehaviour
    {
        private float _duration = 0.5f;
        private Vector3 _startScale = Vector3.one;
        private Vector3 _endScale = Vector3.one;
        private Color _color = Color.white;
        private float _spinDegPerSec;
        private float _age;
        private Material _mat;

        public void Init(float duration, Vector3 startScale, Vector3 endScale, Color color, float spinDegPerSec)
        {
            _duration = Mathf.Max(0.05f, duration);
            _startScale = startScale;
            _endScale = endScale;
            _color = color;
            _spinDegPerSec = spinDegPerSec;
            var mr = GetComponent<MeshRenderer>();
            _mat = mr ? mr.sharedMaterial : null;
            Apply(0f);
        }

        private void Update()
        {
            _age += Time.deltaTime;
            float t = Mathf.Clamp01(_age / _duration);
            transform.rotation = transform.rotation * Quaternion.Euler(0f, _spinDegPerSec * Time.deltaTime, 0f);
            Apply(t);
            if (t >= 1f) Destroy(gameObject);
        }

        private void Apply(float t)
        {
            float grow = 1f - (1f - t) * (1f - t);
            transform.localScale = Vector3.Lerp(_startScale, _endScale, grow);
            if (!_mat) return;
            // Holds full strength for the first third, then fades, so the slash reads before it
            // thins.
            var c = _color;
            c.a = _color.a * Mathf.Clamp01((1f - t) / 0.67f);
            _mat.color = c;
        }
    }

    /// <summary>
    /// The special's forward wave: a front that runs segments steps of stepDist from origin, one
    /// step every StepInterval, following the ground. Every frame it reports the front's ground
    /// point (this is what moves the wave hitbox); each segment it passes gets its cracks and
    /// spikes. At the end it reports completion once and removes itself.
    /// </summary>
    public sealed class ElronixForwardWaveRunner : MonoBehaviour
    {
        private const float StepInterval = 0.05f;

        private Vector3 _origin;
        private Vector3 _dir = Vector3.forward;
        private float _width;
        private float _stepDist;
        private int _segments;
        private bool _isMega;
        private float _aoeMult = 1f;
        private Action<Vector3, Vector3> _onSegmentHit;
        private Action _onComplete;
        private float _age;
        private int _nextSegment;
        private bool _done;

        public void Init(Vector3 origin, Vector3 forwardDir, float width, float stepDist, int segments, bool isMega, float aoeMult,
            Action<Vector3, Vector3> onSegmentHit, Action onComplete)
        {
            _origin = origin;
            var flat = new Vector3(forwardDir.x, 0f, forwardDir.z);
            _dir = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            _width = width;
            _stepDist = Mathf.Max(0.1f, stepDist);
            _segments = Mathf.Max(1, segments);
            _isMega = isMega;
            _aoeMult = aoeMult;
            _onSegmentHit = onSegmentHit;
            _onComplete = onComplete;
            transform.position = origin;
        }

        private void Update()
        {
            if (_done) return;
            _age += Time.deltaTime;
            float total = _segments * _stepDist;
            float front = Mathf.Min(total, _age / StepInterval * _stepDist);

            FindGround(_origin + _dir * front, out Vector3 groundPos, out Vector3 normal);
            transform.position = groundPos;
            _onSegmentHit?.Invoke(groundPos, normal);

            // A segment's cracks appear once the front passes its middle.
            while (_nextSegment < _segments && front >= (_nextSegment + 0.5f) * _stepDist)
            {
                FindGround(_origin + _dir * ((_nextSegment + 0.5f) * _stepDist), out Vector3 segPos, out Vector3 segNormal);
                ElronixVFX.SpawnForwardSegmentVisuals(segPos, segNormal, _dir, _width, _stepDist, _isMega, _aoeMult, _nextSegment);
                _nextSegment++;
            }

            if (front >= total && _nextSegment >= _segments)
            {
                _done = true;
                _onComplete?.Invoke();
                Destroy(gameObject);
            }
        }

        private static void FindGround(Vector3 at, out Vector3 groundPos, out Vector3 normal)
        {
            // Same reach as the segment spikes: 6 above the front down to 10 below it.
            if (Physics.Raycast(at + Vector3.up * 6f, Vector3.down, out RaycastHit hit, 16f, (int)LayerIndex.world.mask))
            {
                groundPos = hit.point;
                normal = hit.normal;
            }
            else
            {
                groundPos = at;
                normal = Vector3.up;
            }
        }
    }

    /// <summary>
    /// A thrown rock chunk: falls under gravity, tumbles, shrinks away over the last part of its
    /// life and removes itself.
    /// </summary>
    public sealed class ElronixFlyingDebris : MonoBehaviour
    {
        private Vector3 _velocity;
        private float _scale = 1f;
        private float _lifetime = 1f;
        private float _age;
        private Vector3 _tumble;

        public void Init(Vector3 velocity, float scale, float lifetime)
        {
            _velocity = velocity;
            _scale = scale;
            _lifetime = Mathf.Max(0.05f, lifetime);
            _tumble = new Vector3(UnityEngine.Random.Range(-540f, 540f), UnityEngine.Random.Range(-540f, 540f), UnityEngine.Random.Range(-540f, 540f));
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            _age += dt;
            _velocity += Physics.gravity * dt;
            transform.position = transform.position + _velocity * dt;
            transform.rotation = transform.rotation * Quaternion.Euler(_tumble.x * dt, _tumble.y * dt, _tumble.z * dt);
            // Full size for the first 60% of its life, then down to nothing.
            float t = Mathf.Clamp01(_age / _lifetime);
            transform.localScale = Vector3.one * (_scale * Mathf.Clamp01((1f - t) / 0.4f));
            if (t >= 1f) Destroy(gameObject);
        }
    }

    /// <summary>
    /// A rock spike: ElronixVFX places it buried under the ground point; it bursts up, holds, sinks
    /// back and removes itself.
    /// </summary>
    public sealed class ElronixSpikeErupt : MonoBehaviour
    {
        private const float RiseTime = 0.12f;
        private const float HoldTime = 0.9f;
        private const float SinkTime = 0.45f;

        private Vector3 _buried;
        private Vector3 _raised;
        private float _age;

        public void Init(Vector3 groundPos, Vector3 normal, float scale)
        {
            // Buried where SpawnRockSpike put it; raised, most of the rock stands above ground.
            _buried = groundPos - normal * (0.9f * scale);
            _raised = groundPos + normal * (0.25f * scale);
            transform.position = _buried;
        }

        private void Update()
        {
            _age += Time.deltaTime;
            float t;
            if (_age < RiseTime)
            {
                float x = _age / RiseTime;
                t = 1f - (1f - x) * (1f - x);
            }
            else if (_age < RiseTime + HoldTime)
            {
                t = 1f;
            }
            else
            {
                float x = Mathf.Clamp01((_age - RiseTime - HoldTime) / SinkTime);
                t = 1f - x * x;
            }
            transform.position = Vector3.Lerp(_buried, _raised, t);
            if (_age >= RiseTime + HoldTime + SinkTime) Destroy(gameObject);
        }
    }
}
