// Stand-in for Unity's ParticleSystem (its modules, MinMaxCurve, MinMaxGradient, Burst, enums) and ParticleSystemRenderer: holds the settings, simulates nothing.
using System;

namespace UnityEngine
{
    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Circle = 10,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoConstants = 3,
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
    }

    public class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
    }

    // Unity adds the renderer with the system; GameObject.AddComponent honours the attribute.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // Module data lives in serialized fields so that Instantiate copies it; the module structs write through to it.
        [SerializeField] private MainData _main = new MainData();
        [SerializeField] private EmissionData _emission = new EmissionData();
        [SerializeField] private ShapeData _shape = new ShapeData();
        [SerializeField] private ColorData _colorOverLifetime = new ColorData();
        [SerializeField] private SizeData _sizeOverLifetime = new SizeData();
        [SerializeField] private LimitData _limitVelocityOverLifetime = new LimitData();
        [SerializeField] private NoiseData _noise = new NoiseData();

        public MainModule main => new MainModule(_main);
        public EmissionModule emission => new EmissionModule(_emission);
        public ShapeModule shape => new ShapeModule(_shape);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(_colorOverLifetime);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(_sizeOverLifetime);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(_limitVelocityOverLifetime);
        public NoiseModule noise => new NoiseModule(_noise);

        /// <summary>
        /// This does nothing in the stub, unlike Unity, where Play starts emitting and simulating
        /// the system (and its children when withChildren is true).
        /// </summary>
        public void Play(bool withChildren = true)
        {
        }

        /// <summary>
        /// This does nothing in the stub, unlike Unity, where Stop halts emission and
        /// StopEmittingAndClear also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
        }

        [Serializable]
        internal class MainData
        {
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public bool playOnAwake = true;
            public bool loop = true;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxCurve startRotation = 0f;
            public MinMaxCurve gravityModifier = 0f;
            public int maxParticles = 1000;
        }

        [Serializable]
        internal class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public Burst[] bursts = new Burst[0];
        }

        [Serializable]
        internal class ShapeData
        {
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f;
            public float radiusThickness = 1f;
        }

        [Serializable]
        internal class ColorData
        {
            public bool enabled;
            public MinMaxGradient color = Color.white;
        }

        [Serializable]
        internal class SizeData
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        [Serializable]
        internal class LimitData
        {
            public bool enabled;
            public float dampen;
            public MinMaxCurve limit = 1f;
        }

        [Serializable]
        internal class NoiseData
        {
            public bool enabled;
            public MinMaxCurve strength = 1f;
            public float frequency = 0.5f;
        }

        public struct MainModule
        {
            private readonly MainData _d;

            internal MainModule(MainData d) => _d = d;

            public ParticleSystemScalingMode scalingMode { get => _d.scalingMode; set => _d.scalingMode = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => _d.simulationSpace; set => _d.simulationSpace = value; }
            public bool playOnAwake { get => _d.playOnAwake; set => _d.playOnAwake = value; }
            public bool loop { get => _d.loop; set => _d.loop = value; }
            public MinMaxGradient startColor { get => _d.startColor; set => _d.startColor = value; }
            public MinMaxCurve startLifetime { get => _d.startLifetime; set => _d.startLifetime = value; }
            public MinMaxCurve startSpeed { get => _d.startSpeed; set => _d.startSpeed = value; }
            public MinMaxCurve startSize { get => _d.startSize; set => _d.startSize = value; }
            public MinMaxCurve startRotation { get => _d.startRotation; set => _d.startRotation = value; }
            public MinMaxCurve gravityModifier { get => _d.gravityModifier; set => _d.gravityModifier = value; }
            public int maxParticles { get => _d.maxParticles; set => _d.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly EmissionData _d;

            internal EmissionModule(EmissionData d) => _d = d;

            public bool enabled { get => _d.enabled; set => _d.enabled = value; }
            public MinMaxCurve rateOverTime { get => _d.rateOverTime; set => _d.rateOverTime = value; }

            public void SetBursts(Burst[] bursts) => _d.bursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ShapeData _d;

            internal ShapeModule(ShapeData d) => _d = d;

            public ParticleSystemShapeType shapeType { get => _d.shapeType; set => _d.shapeType = value; }
            public float radius { get => _d.radius; set => _d.radius = value; }
            public float radiusThickness { get => _d.radiusThickness; set => _d.radiusThickness = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ColorData _d;

            internal ColorOverLifetimeModule(ColorData d) => _d = d;

            public bool enabled { get => _d.enabled; set => _d.enabled = value; }
            public MinMaxGradient color { get => _d.color; set => _d.color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly SizeData _d;

            internal SizeOverLifetimeModule(SizeData d) => _d = d;

            public bool enabled { get => _d.enabled; set => _d.enabled = value; }
            public MinMaxCurve size { get => _d.size; set => _d.size = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly LimitData _d;

            internal LimitVelocityOverLifetimeModule(LimitData d) => _d = d;

            public bool enabled { get => _d.enabled; set => _d.enabled = value; }
            public float dampen { get => _d.dampen; set => _d.dampen = value; }
            public MinMaxCurve limit { get => _d.limit; set => _d.limit = value; }
        }

        public struct NoiseModule
        {
            private readonly NoiseData _d;

            internal NoiseModule(NoiseData d) => _d = d;

            public bool enabled { get => _d.enabled; set => _d.enabled = value; }
            public MinMaxCurve strength { get => _d.strength; set => _d.strength = value; }
            public float frequency { get => _d.frequency; set => _d.frequency = value; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public float constant
            {
                get => constantMax;
                set => constantMax = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
            }

            /// <summary>
            /// This has only a getter in the stub, while Unity's MinMaxGradient.color can also be
            /// set.
            /// </summary>
            public Color color
            {
                get => colorMax;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;

            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }
        }
    }
}
