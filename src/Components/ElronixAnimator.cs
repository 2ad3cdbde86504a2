/*
 * Drives a fixed set of rig bones from baked pose clips, one clip at a time. BindBones finds the
 * bones once and sizes the per-bone buffers. CrossFade copies the pose last written into the from
 * buffers and switches clip. LateUpdate advances clip time, samples the two nearest frames, blends
 * from that copy with a smoothstep weight and writes the local transforms. SetLocomotion and
 * EndActionToLocomotion choose between idle, run and air, while _inAction stops locomotion from
 * replacing a non-looping clip until it finishes.
 */
using UnityEngine;
using DordaRio.Assets;

namespace DordaRio.Components
{
    /// <summary>
    /// Applies clip samples to the rig runtime transforms. Actions crossfade from the current pose; on end returns to locomotion (idle/run/air).
    /// </summary>
    public sealed class ElronixAnimator : MonoBehaviour
    {
        /// <summary>
        /// One entry per bone definition, in definition order, so index i matches bone i in every
        /// clip frame; an entry is null when its path is not found under this transform.
        /// </summary>
        private Transform[] _bones;
        /// <summary>
        /// Always holds the last pose written per bone, which is where the next crossfade starts.
        /// </summary>
        private Vector3[] _curPos;
        private Quaternion[] _curRot;
        private Vector3[] _curScale;
        /// <summary>
        /// Pose captured when the current fade began; it is blended toward the clip sample until
        /// the fade ends.
        /// </summary>
        private Vector3[] _fromPos;
        private Quaternion[] _fromRot;
        private Vector3[] _fromScale;

        private ElronixPoseClip _activeClip;
        private float _clipTime;
        private float _speed = 1f;
        private float _fadeDuration = 0.1f;
        /// <summary>
        /// Starting equal to _fadeDuration means no fade is in progress.
        /// </summary>
        private float _fadeElapsed = 0.1f;

        private bool _inAction;
        /// <summary>
        /// Set only for boulder_charge: that clip stops on its final frame and waits for
        /// EndActionToLocomotion instead of returning on its own.
        /// </summary>
        private bool _holdLastFrame;
        private string _currentLocomotion = "idle";
        private bool _wasGrounded = true;
        private float _moveSpeedRatio = 0f;
        private ElronixPillarSwingRibbon _pillarRibbon;

        private void Awake()
        {
            BindBones();
        }

        private void BindBones()
        {
            // Runs at most once; CrossFade and LateUpdate also call it, so they work even if they
            // run before Awake.
            if (_bones != null) return;

            var defs = ElronixAssetPack.Bones;
            int count = defs.Count;
            _bones = new Transform[count];
            _curPos = new Vector3[count];
            _curRot = new Quaternion[count];
            _curScale = new Vector3[count];
            _fromPos = new Vector3[count];
            _fromRot = new Quaternion[count];
            _fromScale = new Vector3[count];

            for (int i = 0; i < count; i++)
            {
                var d = defs[i];
                Transform t = transform.Find(d.RelativePath);
                _bones[i] = t;
                // Until a clip is applied, the current pose is the rest pose from the bone
                // definitions, so an early crossfade starts from there.
                _curPos[i] = d.LocalPosition;
                _curRot[i] = d.LocalRotation;
                _curScale[i] = d.LocalScale;
                _fromPos[i] = _curPos[i];
                _fromRot[i] = _curRot[i];
                _fromScale[i] = _curScale[i];
            }

            _pillarRibbon = GetComponentInChildren<ElronixPillarSwingRibbon>(true);
            _pillarRibbon?.SetEmitting(false);

            if (ElronixAssetPack.PoseClips.TryGetValue("idle", out var idleClip))
            {
                _activeClip = idleClip;
                _clipTime = 0f;
                // Marks the fade as finished, so the idle pose shows at once instead of blending
                // in from the rest pose.
                _fadeElapsed = _fadeDuration;
                ApplyPoseDirect(0);
            }
        }

        public void SetPillarTrail(bool active, float widthMult = 1f)
        {
            if (!_pillarRibbon) _pillarRibbon = GetComponentInChildren<ElronixPillarSwingRibbon>(true);
            _pillarRibbon?.SetEmitting(active, widthMult);
        }

        public void CrossFade(string clipName, float fadeDuration = 0.1f, float speed = 1f, bool forceRestart = true)
        {
            BindBones();
            if (!ElronixAssetPack.PoseClips.TryGetValue(clipName, out var next)) return;

            // When the clip is the same and forceRestart is false, only the speed changes and
            // playback continues from its current time. Locomotion calls use this so run and idle
            // do not restart every frame.
            if (_activeClip == next && !forceRestart)
            {
                _speed = speed;
                return;
            }

            int cnt = _bones.Length;
            for (int i = 0; i < cnt; i++)
            {
                // Copies what was last written, even mid-fade, so the new fade starts from the
                // visible pose without a jump.
                _fromPos[i] = _curPos[i];
                _fromRot[i] = _curRot[i];
                _fromScale[i] = _curScale[i];
            }

            _activeClip = next;
            _clipTime = 0f;
            // Speed is at least 0.1 and fade at least 0.02 s, which also keeps the fade division
            // in LateUpdate away from zero.
            _speed = Mathf.Max(0.1f, speed);
            _fadeDuration = Mathf.Max(0.02f, fadeDuration);
            _fadeElapsed = 0f;

            // Only non-looping clips count as actions; looping ones can be replaced by locomotion
            // at any time.
            _inAction = !next.Loop;
            _holdLastFrame = clipName == "boulder_charge";
        }

        public void TriggerJumpRoll()
        {
            if (_inAction) return;
            CrossFade("air", 0.06f, 1f, true);
            // Clears the action flag CrossFade may have set, so the air clip behaves as locomotion
            // and landing can replace it.
            _inAction = false;
        }

        public void SetLocomotion(bool grounded, float moveSpeedRatio)
        {
            _moveSpeedRatio = Mathf.Max(0f, moveSpeedRatio);
            // On the ground, a ratio above 0.08 picks run: 0.05 gives idle and 0.1 gives run.
            string desired = grounded ? (_moveSpeedRatio > 0.08f ? "run" : "idle") : "air";
            _currentLocomotion = desired;

            if (!_inAction)
            {
                if (!grounded)
                {
                    // Only the change from grounded to airborne starts the air clip; staying
                    // airborne leaves the current clip playing.
                    if (_wasGrounded) CrossFade("air", 0.08f, 1f, true);
                    _inAction = false;
                }
                else
                {
                    // Run playback speed follows movement: ratio 1 gives 0.55, ratio 0.5 gives
                    // 0.275 raised to 0.35, and ratio 3 gives 1.65 cut to 1.55.
                    float runSpeedScale = desired == "run" ? Mathf.Clamp(_moveSpeedRatio * 0.55f, 0.35f, 1.55f) : 1f;
                    CrossFade(desired, 0.12f, runSpeedScale, false);
                }
            }
            _wasGrounded = grounded;
        }

        public void EndActionToLocomotion(float fadeDuration = 0.12f)
        {
            _inAction = false;
            _holdLastFrame = false;
            SetPillarTrail(false, 1f);

            // Same speed rule as SetLocomotion, using the last state and ratio that SetLocomotion
            // recorded.
            float toSpeed = _currentLocomotion == "run" ? Mathf.Clamp(_moveSpeedRatio * 0.55f, 0.35f, 1.55f) : 1f;
            CrossFade(_currentLocomotion, fadeDuration, toSpeed, false);
        }

        private void LateUpdate()
        {
            BindBones();
            if (_activeClip == null) return;

            _clipTime += Time.deltaTime * _speed;
            if (_activeClip.Loop)
            {
                // Wraps looping time: with a 1 s duration, 1.2 s becomes 0.2 s. Near-zero
                // durations are skipped so the modulo never uses zero.
                if (_activeClip.Duration > 0.001f) _clipTime %= _activeClip.Duration;
            }
            else if (_clipTime >= _activeClip.Duration)
            {
                // Non-looping clips stop on their last frame. An action then hands back to
                // locomotion, which changes _activeClip before the sampling below runs.
                _clipTime = _activeClip.Duration;
                if (_inAction && !_holdLastFrame)
                {
                    EndActionToLocomotion(0.12f);
                }
            }

            float t = _activeClip.Duration > 0.0001f ? _clipTime / _activeClip.Duration : 0f;
            t = Mathf.Clamp01(t);
            // Maps normalized time onto a pair of frames: with 31 frames, t 0.51 gives frameFloat
            // 15.3, so frames 15 and 16 are mixed at 0.3.
            float frameFloat = t * (_activeClip.FrameCount - 1);
            int f0 = Mathf.Clamp(Mathf.FloorToInt(frameFloat), 0, _activeClip.FrameCount - 1);
            int f1 = Mathf.Min(f0 + 1, _activeClip.FrameCount - 1);
            float frameLerp = frameFloat - f0;

            float fadeT = 1f;
            if (_fadeElapsed < _fadeDuration)
            {
                _fadeElapsed = Mathf.Min(_fadeDuration, _fadeElapsed + Time.deltaTime);
                float x = Mathf.Clamp01(_fadeElapsed / _fadeDuration);
                // Smoothstep easing: x 0.25 gives about 0.156 and x 0.5 gives 0.5.
                fadeT = x * x * (3f - 2f * x);
            }

            int bonesCount = _bones.Length;
            // Clip arrays are frame-major, so bone i of frame f sits at f times the bone count
            // plus i.
            int base0 = f0 * bonesCount;
            int base1 = f1 * bonesCount;

            for (int i = 0; i < bonesCount; i++)
            {
                Transform tr = _bones[i];
                if (!tr) continue;

                int i0 = base0 + i;
                int i1 = base1 + i;

                Vector3 posTarget = Vector3.Lerp(_activeClip.Pos[i0], _activeClip.Pos[i1], frameLerp);
                Quaternion rotTarget = Quaternion.Slerp(_activeClip.Rot[i0], _activeClip.Rot[i1], frameLerp);
                Vector3 scaleTarget = Vector3.Lerp(_activeClip.Scale[i0], _activeClip.Scale[i1], frameLerp);

                Vector3 posOut = posTarget;
                Quaternion rotOut = rotTarget;
                Vector3 scaleOut = scaleTarget;

                // Once the fade weight is essentially 1, the clip sample is used unchanged.
                if (fadeT < 0.999f)
                {
                    posOut = Vector3.Lerp(_fromPos[i], posTarget, fadeT);
                    rotOut = Quaternion.Slerp(_fromRot[i], rotTarget, fadeT);
                    scaleOut = Vector3.Lerp(_fromScale[i], scaleTarget, fadeT);
                }

                _curPos[i] = posOut;
                _curRot[i] = rotOut;
                _curScale[i] = scaleOut;
                tr.localPosition = posOut;
                tr.localRotation = rotOut;
                tr.localScale = scaleOut;
            }

            // Called only after every bone is posed, so anything it reads from the rig reflects
            // this frame's pose.
            _pillarRibbon?.SampleFrame();
        }

        private void ApplyPoseDirect(int frame)
        {
            if (_activeClip == null || _bones == null) return;
            int bonesCount = _bones.Length;
            // Writes one frame with no blending and also updates the current pose, so a later
            // crossfade starts from it.
            int baseF = Mathf.Clamp(frame, 0, _activeClip.FrameCount - 1) * bonesCount;
            for (int i = 0; i < bonesCount; i++)
            {
                Transform t = _bones[i];
                if (!t) continue;
                int idx = baseF + i;
                _curPos[i] = _activeClip.Pos[idx];
                _curRot[i] = _activeClip.Rot[idx];
                _curScale[i] = _activeClip.Scale[idx];
                t.localPosition = _curPos[i];
                t.localRotation = _curRot[i];
                t.localScale = _curScale[i];
            }
        }
    }
}
