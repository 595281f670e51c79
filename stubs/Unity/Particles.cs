// Stand-in for Unity's particle types (UnityEngine): a ParticleSystem holds its modules' settings
// as serialized fields (so Instantiate copies them), and the module structs are views that read and
// write those fields. Curves, gradients and their keys are plain data; nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoCurves,
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField]
        private float m_Time;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private float m_InTangent;

        [SerializeField]
        private float m_OutTangent;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public float inTangent
        {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        public float outTangent
        {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }
    }

    /// <summary>A curve as its keys, plain data.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
        }

        public Keyframe[] keys
        {
            get { return m_Keys != null ? (Keyframe[])m_Keys.Clone() : new Keyframe[0]; }
            set { m_Keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0]; }
        }

        public int length
        {
            get { return m_Keys != null ? m_Keys.Length : 0; }
        }

        /// <summary>
        /// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd): two keys whose
        /// tangents are the line's slope, or one key when both times are equal.
        /// </summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, slope),
                new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            this.color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>A gradient as its colour and alpha keys, plain data. New: opaque white throughout.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField]
        private GradientColorKey[] m_ColorKeys;

        [SerializeField]
        private GradientAlphaKey[] m_AlphaKeys;

        public Gradient()
        {
            Color white = new Color(1f, 1f, 1f, 1f);
            m_ColorKeys = new[] { new GradientColorKey(white, 0f), new GradientColorKey(white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return m_ColorKeys != null ? (GradientColorKey[])m_ColorKeys.Clone() : new GradientColorKey[0]; }
            set { m_ColorKeys = value != null ? (GradientColorKey[])value.Clone() : new GradientColorKey[0]; }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return m_AlphaKeys != null ? (GradientAlphaKey[])m_AlphaKeys.Clone() : new GradientAlphaKey[0]; }
            set { m_AlphaKeys = value != null ? (GradientAlphaKey[])value.Clone() : new GradientAlphaKey[0]; }
        }
    }

    /// <summary>
    /// A particle system's settings. Each module is a view (main, emission, colorOverLifetime,
    /// forceOverLifetime, sizeOverLifetime) whose properties read and write the serialized fields
    /// below, so a module value written through any view is seen by every later view and copied by
    /// Instantiate.
    /// </summary>
    public class ParticleSystem : Component
    {
        // main
        [SerializeField]
        private bool m_Looping = true;

        [SerializeField]
        private float m_Duration = 5f;

        [SerializeField]
        private ParticleSystemSimulationSpace m_SimulationSpace = ParticleSystemSimulationSpace.Local;

        [SerializeField]
        private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);

        [SerializeField]
        private MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);

        [SerializeField]
        private MinMaxCurve m_StartSize = new MinMaxCurve(1f);

        [SerializeField]
        private MinMaxGradient m_StartColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));

        [SerializeField]
        private int m_MaxParticles = 1000;

        // emission
        [SerializeField]
        private bool m_EmissionEnabled = true;

        [SerializeField]
        private int m_BurstCount;

        [SerializeField]
        private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);

        [SerializeField]
        private MinMaxCurve m_RateOverDistance = new MinMaxCurve(0f);

        // colorOverLifetime
        [SerializeField]
        private bool m_ColorOverLifetimeEnabled;

        [SerializeField]
        private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(new Gradient());

        // forceOverLifetime
        [SerializeField]
        private bool m_ForceEnabled;

        [SerializeField]
        private ParticleSystemSimulationSpace m_ForceSpace = ParticleSystemSimulationSpace.Local;

        [SerializeField]
        private MinMaxCurve m_ForceX = new MinMaxCurve(0f);

        [SerializeField]
        private MinMaxCurve m_ForceY = new MinMaxCurve(0f);

        [SerializeField]
        private MinMaxCurve m_ForceZ = new MinMaxCurve(0f);

        // sizeOverLifetime
        [SerializeField]
        private bool m_SizeEnabled;

        [SerializeField]
        private MinMaxCurve m_SizeOverLifetime = new MinMaxCurve(1f);

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule(this); }
        }

        public ForceOverLifetimeModule forceOverLifetime
        {
            get { return new ForceOverLifetimeModule(this); }
        }

        public SizeOverLifetimeModule sizeOverLifetime
        {
            get { return new SizeOverLifetimeModule(this); }
        }

        private static ParticleSystem Require(ParticleSystem system)
        {
            if (system == null)
            {
                throw new NullReferenceException("This particle system module is not attached to a ParticleSystem.");
            }
            return system;
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool loop
            {
                get { return Require(m_System).m_Looping; }
                set { Require(m_System).m_Looping = value; }
            }

            public float duration
            {
                get { return Require(m_System).m_Duration; }
                set { Require(m_System).m_Duration = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return Require(m_System).m_SimulationSpace; }
                set { Require(m_System).m_SimulationSpace = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return Require(m_System).m_StartLifetime; }
                set { Require(m_System).m_StartLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return Require(m_System).m_StartSpeed; }
                set { Require(m_System).m_StartSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return Require(m_System).m_StartSize; }
                set { Require(m_System).m_StartSize = value; }
            }

            public MinMaxGradient startColor
            {
                get { return Require(m_System).m_StartColor; }
                set { Require(m_System).m_StartColor = value; }
            }

            public int maxParticles
            {
                get { return Require(m_System).m_MaxParticles; }
                set { Require(m_System).m_MaxParticles = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return Require(m_System).m_EmissionEnabled; }
                set { Require(m_System).m_EmissionEnabled = value; }
            }

            /// <summary>The number of bursts; negative counts are stored as 0.</summary>
            public int burstCount
            {
                get { return Require(m_System).m_BurstCount; }
                set { Require(m_System).m_BurstCount = Math.Max(0, value); }
            }

            public MinMaxCurve rateOverTime
            {
                get { return Require(m_System).m_RateOverTime; }
                set { Require(m_System).m_RateOverTime = value; }
            }

            public MinMaxCurve rateOverDistance
            {
                get { return Require(m_System).m_RateOverDistance; }
                set { Require(m_System).m_RateOverDistance = value; }
            }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return Require(m_System).m_ColorOverLifetimeEnabled; }
                set { Require(m_System).m_ColorOverLifetimeEnabled = value; }
            }

            public MinMaxGradient color
            {
                get { return Require(m_System).m_ColorOverLifetime; }
                set { Require(m_System).m_ColorOverLifetime = value; }
            }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return Require(m_System).m_ForceEnabled; }
                set { Require(m_System).m_ForceEnabled = value; }
            }

            public ParticleSystemSimulationSpace space
            {
                get { return Require(m_System).m_ForceSpace; }
                set { Require(m_System).m_ForceSpace = value; }
            }

            public MinMaxCurve x
            {
                get { return Require(m_System).m_ForceX; }
                set { Require(m_System).m_ForceX = value; }
            }

            public MinMaxCurve y
            {
                get { return Require(m_System).m_ForceY; }
                set { Require(m_System).m_ForceY = value; }
            }

            public MinMaxCurve z
            {
                get { return Require(m_System).m_ForceZ; }
                set { Require(m_System).m_ForceZ = value; }
            }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal SizeOverLifetimeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled
            {
                get { return Require(m_System).m_SizeEnabled; }
                set { Require(m_System).m_SizeEnabled = value; }
            }

            public MinMaxCurve size
            {
                get { return Require(m_System).m_SizeOverLifetime; }
                set { Require(m_System).m_SizeOverLifetime = value; }
            }
        }

        /// <summary>
        /// A value that is a constant, a range between two constants, or a curve scaled by a
        /// multiplier, depending on mode.
        /// </summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField]
            private ParticleSystemCurveMode m_Mode;

            [SerializeField]
            private float m_ConstantMin;

            [SerializeField]
            private float m_ConstantMax;

            [SerializeField]
            private float m_CurveMultiplier;

            [SerializeField]
            private AnimationCurve m_CurveMin;

            [SerializeField]
            private AnimationCurve m_CurveMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
                m_CurveMultiplier = 0f;
                m_CurveMin = null;
                m_CurveMax = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = null;
                m_CurveMax = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves;
                m_ConstantMin = 0f;
                m_ConstantMax = 0f;
                m_CurveMultiplier = multiplier;
                m_CurveMin = min;
                m_CurveMax = max;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }

            public ParticleSystemCurveMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            /// <summary>The value in Constant mode (shares storage with constantMax).</summary>
            public float constant
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float constantMin
            {
                get { return m_ConstantMin; }
                set { m_ConstantMin = value; }
            }

            public float constantMax
            {
                get { return m_ConstantMax; }
                set { m_ConstantMax = value; }
            }

            public float curveMultiplier
            {
                get { return m_CurveMultiplier; }
                set { m_CurveMultiplier = value; }
            }

            /// <summary>The curve in Curve mode (shares storage with curveMax).</summary>
            public AnimationCurve curve
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }

            public AnimationCurve curveMin
            {
                get { return m_CurveMin; }
                set { m_CurveMin = value; }
            }

            public AnimationCurve curveMax
            {
                get { return m_CurveMax; }
                set { m_CurveMax = value; }
            }
        }

        /// <summary>
        /// A colour or a gradient, depending on mode. gradient is null unless it was made from or
        /// given a gradient.
        /// </summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField]
            private ParticleSystemGradientMode m_Mode;

            [SerializeField]
            private Color m_ColorMin;

            [SerializeField]
            private Color m_ColorMax;

            [SerializeField]
            private Gradient m_GradientMin;

            [SerializeField]
            private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMin = new Color(0f, 0f, 0f, 0f);
                m_ColorMax = color;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_ColorMin = new Color(0f, 0f, 0f, 0f);
                m_ColorMax = new Color(0f, 0f, 0f, 0f);
                m_GradientMin = null;
                m_GradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients;
                m_ColorMin = new Color(0f, 0f, 0f, 0f);
                m_ColorMax = new Color(0f, 0f, 0f, 0f);
                m_GradientMin = min;
                m_GradientMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }

            public ParticleSystemGradientMode mode
            {
                get { return m_Mode; }
                set { m_Mode = value; }
            }

            /// <summary>The colour in Color mode (shares storage with colorMax).</summary>
            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            /// <summary>The gradient in Gradient mode (shares storage with gradientMax).</summary>
            public Gradient gradient
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
            }

            public Gradient gradientMin
            {
                get { return m_GradientMin; }
                set { m_GradientMin = value; }
            }

            public Gradient gradientMax
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
            }
        }
    }
}
