using System;
using Jotunn.Managers;
using Ragnaroll.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Ragnaroll.Content
{
    /// <summary>
    /// La fumée d'un joint, empruntée à la torche au sol en bois : la poussière de sa
    /// pose et la fumée de son ajout de bois à la prise, des bouffées pendant qu'on fume
    /// et un panache qui suit le fumeur. Le briquet vient de la bougie à résine.
    /// </summary>
    internal static class SmokeEffects
    {
        /// <summary>
        /// Dust and puff both come from this prefab; without its Piece and Fireplace there is no
        /// smoke at all, though the lighter can still play.
        /// </summary>
        const string SourcePrefab = "piece_groundtorch_wood";
        const string SmokeChild = "smoke";
        const string PuffPrefab = "RagnarollSmokePuff";
        const string TrailPrefab = "RagnarollSmokeTrail";
        const string LightUpPrefab = "RagnarollLightUp";

        /// <summary>
        /// Le briquet, pour la prise du joint : l'effet de variante 2 des
        /// <c>m_toggleOnEffects</c> de <c>Candle_resin</c>, réduit à son son.
        /// </summary>
        const string LightSourcePrefab = "Candle_resin";
        /// <summary>
        /// Only enabled toggle-on entries with this variant count; when several match, the loop
        /// keeps the last one.
        /// </summary>
        const int OutVariant = 2;

        /// <summary>Le briquet joué à un dixième de son volume d'origine.</summary>
        const float LightUpVolume = 0.1f;
        /// <summary>
        /// Metres along the smoker's forward from the head point.
        /// </summary>
        const float MouthOffset = 0.2f; // devant la tête, là où sort la fumée

        /// <summary>
        /// The puff and trail window in UpdateStatusEffect and CreateTrail's duration; CreateTrail's
        /// 18.5 s timeout must move with it.
        /// </summary>
        internal const float SmokingSeconds = 15f;
        /// <summary>
        /// With puffs 8 to 12 s apart inside a 15 s window, at most one timed puff happens: the
        /// first lands at 8 to 12 s, the next at 16 s or later.
        /// </summary>
        const float PuffMinSeconds = 8f;
        const float PuffMaxSeconds = 12f;
        const float TrailPerSecond = 3f;
        const float TrailPerMeter = 4f;
        const float TrailMinLifetime = 1.5f;
        const float TrailMaxLifetime = 2.5f;
        const float TrailMinSize = 0.25f;
        const float TrailMaxSize = 0.5f;
        const float TrailAlpha = 0.4f;
        const int TrailMaxParticles = 100;

        /// <summary>
        /// Each of these stays null when its source is missing, and every user checks for null.
        /// </summary>
        static GameObject s_dust;   // la poussière de la prise
        static GameObject s_puff;   // la fumée d'entretien, rejouée à la prise et aux bouffées
        static GameObject s_trail;  // le panache que la respiration laisse derrière soi

        /// <summary>
        /// Built first and on its own, so a missing torch does not also silence the lighter.
        /// </summary>
        internal static void CreatePrefabs()
        {
            s_lightUp = CreateLightUp();

            var source = PrefabManager.Instance.GetPrefab(SourcePrefab);
            var piece = source == null ? null : source.GetComponent<Piece>();
            var fireplace = source == null ? null : source.GetComponent<Fireplace>();
            if (piece == null || fireplace == null)
            {
                Log.Warning($"« {SourcePrefab} » introuvable, sans Piece ou sans Fireplace : "
                    + "fumer un joint ne fera pas de fumée.");
                return;
            }

            // Dust may be null while the puff exists; each is instantiated independently.
            s_dust = Visual(piece.m_placeEffect);
            s_puff = CreatePuff(Visual(fireplace.m_fuelAddedEffects));
            // The trail is a clone of the finished puff, so it needs the puff to exist.
            if (s_puff != null)
                s_trail = CreateTrail(s_puff);
        }

        /// <summary>La prise : le briquet, la poussière et une bouffée à la bouche.</summary>
        internal static void Exhale(Player smoker)
        {
            // All three spawn at the same mouth point, unrotated.
            var mouth = MouthOf(smoker);
            if (s_lightUp != null)
                Object.Instantiate(s_lightUp, mouth, Quaternion.identity);
            if (s_dust != null)
                Object.Instantiate(s_dust, mouth, Quaternion.identity);
            if (s_puff != null)
                Object.Instantiate(s_puff, mouth, Quaternion.identity);
        }

        /// <summary>Une bouffée à la bouche pendant qu'on fume.</summary>
        internal static void Puff(Player smoker)
        {
            if (s_puff != null)
                Object.Instantiate(s_puff, MouthOf(smoker), Quaternion.identity);
        }

        /// <summary>Le délai avant la bouffée suivante.</summary>
        internal static float NextPuffDelay()
        {
            return UnityEngine.Random.Range(PuffMinSeconds, PuffMaxSeconds);
        }

        /// <summary>Le panache, accroché au fumeur depuis sa bouche.</summary>
        internal static GameObject StartTrail(Player smoker)
        {
            if (s_trail == null)
                return null;

            // Spawned with the smoker's rotation at the mouth, then parented with world position
            // kept, so the mouth offset is preserved as the smoker moves.
            var trail = Object.Instantiate(s_trail, MouthOf(smoker), smoker.transform.rotation);
            trail.transform.SetParent(smoker.transform, true);
            return trail;
        }

        /// <summary>Le panache retiré du monde, s'il y est encore.</summary>
        internal static void StopTrail(GameObject trail)
        {
            // Null or an invalid view means the trail is already gone; nothing is removed then.
            if (trail == null)
                return;

            var view = trail.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
                return;

            // Ownership is claimed first so the removal runs as owner of the networked object.
            view.ClaimOwnership();
            view.Destroy();
        }

        static Vector3 MouthOf(Player smoker)
        {
            return smoker.GetHeadPoint() + smoker.transform.forward * MouthOffset;
        }

        /// <summary>Le premier effet actif de la liste qui n'a pas de son : son visuel.</summary>
        static GameObject Visual(EffectList borrowed)
        {
            // The first enabled entry with no AudioSource, inactive children included, so a
            // sound-only entry is never taken as the visual. The shared prefab itself is returned
            // and is instantiated directly.
            foreach (var prefab in borrowed.m_effectPrefabs)
                if (prefab != null && prefab.m_enabled && prefab.m_prefab != null
                    && prefab.m_prefab.GetComponentInChildren<AudioSource>(true) == null)
                    return prefab.m_prefab;

            Log.Warning($"Un effet de « {SourcePrefab} » n'a plus de visuel : "
                + "fumer en fera moins.");
            return null;
        }

        /// <summary>
        /// L'effet d'ajout de bois réduit à sa seule fumée, ramenée à l'origine de l'effet
        /// et blanchie.
        /// </summary>
        static GameObject CreatePuff(GameObject lighting)
        {
            if (lighting == null)
                return null;

            // The clone is only registered with AddPrefab once trimmed; on failure it is destroyed
            // instead.
            var puff = PrefabManager.Instance.CreateClonedPrefab(PuffPrefab, lighting);
            if (puff == null)
                return null;

            var smoke = puff.transform.Find(SmokeChild);
            var particles = smoke == null ? null : smoke.GetComponent<ParticleSystem>();
            if (particles == null)
            {
                Log.Warning($"L'allumage de « {SourcePrefab} » n'a plus de fumée "
                    + $"« {SmokeChild} » : fumer en fera moins.");
                Object.DestroyImmediate(puff);
                return null;
            }

            // Backwards, because DestroyImmediate removes the child at once and a forward loop
            // would skip the next one.
            for (int i = puff.transform.childCount - 1; i >= 0; i--)
            {
                var child = puff.transform.GetChild(i);
                if (child != smoke)
                    Object.DestroyImmediate(child.gameObject);
            }

            // The smoke starts at the spawn point, which is the mouth.
            smoke.localPosition = Vector3.zero;

            var over = particles.colorOverLifetime;
            // Null when the module does not hold a single gradient; the alpha then falls back to
            // fading from 1 to 0.
            var steps = over.color.gradient;
            var fade = new Gradient
            {
                // Blanche en sortant, grisée en fin de vie ; la transparence d'origine reste.
                colorKeys = new[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(new Color(0.8f, 0.8f, 0.8f), 1f)
                },
                alphaKeys = steps != null ? steps.alphaKeys
                    : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) }
            };
            // Module structs write through to the system only on assignment.
            over.color = new ParticleSystem.MinMaxGradient(fade);

            PrefabManager.Instance.AddPrefab(puff);
            return puff;
        }

        /// <summary>
        /// L'effet d'allumage de la bougie à résine réduit à son seul son, sans
        /// sous-titre et bien plus bas.
        /// </summary>
        static GameObject CreateLightUp()
        {
            var source = PrefabManager.Instance.GetPrefab(LightSourcePrefab);
            var fireplace = source == null ? null : source.GetComponent<Fireplace>();

            GameObject outEffect = null;
            if (fireplace != null)
                foreach (var prefab in fireplace.m_toggleOnEffects.m_effectPrefabs)
                    if (prefab != null && prefab.m_enabled && prefab.m_variant == OutVariant
                        && prefab.m_prefab != null)
                        outEffect = prefab.m_prefab;

            // The child is kept by name below because the clone's transforms differ from the
            // source's.
            var audio = outEffect == null ? null : outEffect.GetComponentInChildren<AudioSource>(true);
            // Le son doit être un enfant direct de l'effet : c'est lui seul qu'on garde.
            if (audio == null || audio.transform.parent != outEffect.transform)
            {
                Log.Warning($"« {LightSourcePrefab} » introuvable ou sans son d'extinction : "
                    + "la prise d'un joint restera muette.");
                return null;
            }

            var lightUp = PrefabManager.Instance.CreateClonedPrefab(LightUpPrefab, outEffect);
            if (lightUp == null)
                return null;

            // Any sibling sharing this name would survive too.
            var voice = audio.name;
            for (int i = lightUp.transform.childCount - 1; i >= 0; i--)
            {
                var child = lightUp.transform.GetChild(i);
                if (child.name != voice)
                    Object.DestroyImmediate(child.gameObject);
            }

            // Only the first ZSFX is adjusted. An empty caption token shows no subtitle; a volume
            // of 0.8 becomes 0.08.
            var sfx = lightUp.GetComponentInChildren<ZSFX>(true);
            if (sfx != null)
            {
                sfx.m_closedCaptionToken = "";
                sfx.m_minVol *= LightUpVolume;
                sfx.m_maxVol *= LightUpVolume;
            }

            PrefabManager.Instance.AddPrefab(lightUp);
            return lightUp;
        }

        static GameObject s_lightUp;

        /// <summary>
        /// La bouffée changée en panache : synchronisé sur le fumeur, émis pendant les
        /// 15 s où l'on fume, au temps et à la distance parcourue.
        /// </summary>
        static GameObject CreateTrail(GameObject puff)
        {
            var trail = PrefabManager.Instance.CreateClonedPrefab(TrailPrefab, puff);
            if (trail == null)
                return null;

            // Sa position suit le personnage chez les autres joueurs.
            var sync = trail.AddComponent<ZSyncTransform>();
            sync.m_syncPosition = true;
            sync.m_characterParentSync = true;

            // 18.5 s is the 15 s of emission plus the 2.5 s longest particle life plus a 1 s
            // margin.
            var ending = trail.GetComponent<TimedDestruction>();
            if (ending != null)
                ending.m_timeout = 18.5f; // les 15 s plus un filet qui s'achève

            // Not null: CreatePuff keeps only a smoke child that has a ParticleSystem.
            var particles = trail.GetComponentInChildren<ParticleSystem>(true);
            var main = particles.main;
            main.loop = false;            // joué une fois : il finit et part
            main.duration = SmokingSeconds;
            // World space leaves emitted particles behind as the smoker moves, which is what draws
            // the trail.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(TrailMinLifetime, TrailMaxLifetime);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.3f);
            main.startSize = new ParticleSystem.MinMaxCurve(TrailMinSize, TrailMaxSize);
            main.startColor = new Color(1f, 1f, 1f, TrailAlpha);
            main.maxParticles = TrailMaxParticles;

            var emission = particles.emission;
            emission.burstCount = 0;      // pas de jet d'un coup, seulement le flux
            // 3 per second plus 4 per metre, each living at most 2.5 s: at 5 m/s about (3 + 20) ×
            // 2.5 ≈ 58 are alive, under the cap of 100.
            emission.rateOverTime = TrailPerSecond;
            emission.rateOverDistance = TrailPerMeter;

            // La fumée monte doucement.
            var forceOverLifetime = particles.forceOverLifetime;
            forceOverLifetime.enabled = true;
            forceOverLifetime.space = ParticleSystemSimulationSpace.World;
            forceOverLifetime.x = new ParticleSystem.MinMaxCurve(0f, 0f);
            forceOverLifetime.y = new ParticleSystem.MinMaxCurve(0.2f, 0.4f);
            forceOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, 0f);

            // Elle s'étale en vieillissant.
            var sizeOverLifetime = particles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // The multiplier goes from 0.5 to 1.5, so a 0.25 to 0.5 start size spans 0.125 to
            // 0.75.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.5f));

            PrefabManager.Instance.AddPrefab(trail);
            return trail;
        }
    }
}
