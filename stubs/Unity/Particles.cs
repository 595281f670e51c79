// Stand-in for Unity's particle types (UnityEngine): a ParticleSystem's modules, curves and gradients
// are plain data; nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        Curve,
        TwoConstants
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// This public array field holds the very array passed in. Unity's keys property gives a
        /// copy on each get, so there editing an element has no effect until the array is assigned
        /// back, but here it changes the curve at once.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // Two keys whose tangents are the line's slope, or one key when both times are equal.
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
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

    // A new gradient is opaque white throughout.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These are public array fields, unlike Unity's colorKeys and alphaKeys properties, which
        /// return copies. Writing into an element here changes the gradient itself.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
    }

    // Each module is a serialized object of the system's own, so what is written through
    // `var main = system.main; main.loop = false;` changes the system, and Instantiate copies it.
    public class ParticleSystem : Component
    {
        /// <summary>
        /// These are writable fields, unlike Unity's get-only module properties, so here a whole
        /// module can be replaced by assignment.
        /// </summary>
        public MainModule main = new MainModule();
        public EmissionModule emission = new EmissionModule();
        public ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public ForceOverLifetimeModule forceOverLifetime = new ForceOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime = new SizeOverLifetimeModule();

        [Serializable]
        public class MainModule
        {
            public bool loop = true;
            public float duration = 5f;
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSpeed = 5f;
            public MinMaxCurve startSize = 1f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
        }

        [Serializable]
        public class EmissionModule
        {
            public int burstCount;
            public MinMaxCurve rateOverTime = 10f;
            public MinMaxCurve rateOverDistance = 0f;
        }

        [Serializable]
        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color = new MinMaxGradient(new Gradient());
        }

        [Serializable]
        public class ForceOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x = 0f;
            public MinMaxCurve y = 0f;
            public MinMaxCurve z = 0f;
        }

        [Serializable]
        public class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }

        // A constant (kept as constantMax), a range between two constants, or a curve times a multiplier.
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
                constantMax = constant;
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

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // A colour, or a gradient (null unless made from one).
        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color) : this()
            {
                this.color = color;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
