/*
 * Plays the feedback for a care act by borrowing effect lists from live game prefabs instead of
 * carrying its own. Play chooses one sound list and one physical list by action, and each goes
 * through Keep, which copies only the entries that pass a test into a new EffectList, so the
 * source prefab's list is left as it was. Source finds a prefab and its component, or warns and
 * yields null. Every path accepts that null and plays nothing for that half.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// The care acts, said with the game's own effects: watering sounds like the fermenter
    /// and splashes like the bathtub, pruning sounds like placing the plant and sheds the
    /// bush's leaves.
    /// </summary>
    internal static class CareEffects
    {
        private const string LiquidSourcePrefab = "fermenter";
        private const string SplashSourcePrefab = "piece_bathtub";
        private const string LeafSourcePrefab = "Bush01";
        private const string SplashEffectPrefix = "vfx_watersplash";
        private const float LeafHeight = 0.4f;

        /// <summary>
        /// Every action other than Water is treated as pruning. The sound half and the visual half
        /// are guarded separately, so a missing source silences only its own half.
        /// </summary>
        internal static void Play(CareAction action, Plant plant, Transform at)
        {
            var watering = action == CareAction.Water;
            // Only entries that carry an AudioSource are kept, so a borrowed list that also holds
            // particles contributes just its sound here.
            var voices = SoundOnly(watering ? LiquidEffects() : PruningEffects(plant));
            voices?.Create(at.position, at.rotation);
            var physical = watering ? SplashEffects() : LeafEffects();
            // The splash plays at the plant's base. The leaves are raised by LeafHeight, so a
            // plant at y = 10 sheds them from y = 10.4.
            physical?.Create(watering ? at.position : at.position + Vector3.up * LeafHeight, at.rotation);
        }

        /// <summary>The fermenter's own effects, read off the live prefab. Null when the prefab
        /// is missing.</summary>
        static EffectList LiquidEffects()
        {
            var carboy = Source<Fermenter>(LiquidSourcePrefab, "l'arrosage restera muet");
            return carboy == null ? null : carboy.m_addedEffects;
        }

        /// <summary>The plant's own placing effects.</summary>
        static EffectList PruningEffects(Plant plant)
        {
            // This is null when the plant is null or has no Piece. Pruning then stays silent
            // without any warning.
            var plot = plant == null ? null : plant.GetComponent<Piece>();
            return plot == null ? null : plot.m_placeEffect;
        }

        /// <summary>Just the splash out of the tub's list.</summary>
        static EffectList SplashEffects()
        {
            var tub = Source<Piece>(SplashSourcePrefab, "l'arrosage restera sans éclaboussure");
            var splash = Keep(tub == null ? null : tub.m_placeEffect,
                effect => effect.m_prefab.name.StartsWith(SplashEffectPrefix, StringComparison.Ordinal));
            // A missing tub has already warned inside Source. This warning fires only when the tub
            // exists but none of its place effects has a name starting with the prefix.
            if (tub != null && splash == null)
            {
                Log.Warning($"« {SplashSourcePrefab} » ne pose plus d'effet « {SplashEffectPrefix} » : l'arrosage restera sans éclaboussure.");
            }
            return splash;
        }

        /// <summary>The bush's own hit effects, its sounds left out.</summary>
        static EffectList LeafEffects()
        {
            var bush = Source<Destructible>(LeafSourcePrefab, "la taille restera sans feuilles");
            // This is the complement of SoundOnly: a hit entry with an AudioSource anywhere among
            // its children, even inactive ones, is dropped.
            return Keep(bush == null ? null : bush.m_hitEffect, effect => !HasSound(effect));
        }

        /// <summary>A prefab and its component, or a warning and null.</summary>
        static T Source<T>(string prefabName, string consequence) where T : Component
        {
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            var component = prefab == null ? null : prefab.GetComponent<T>();
            if (component == null)
            {
                Log.Warning($"« {prefabName} » introuvable ou sans {typeof(T).Name} : {consequence}.");
            }
            return component;
        }

        static EffectList SoundOnly(EffectList borrowed) => Keep(borrowed, HasSound);
        static bool HasSound(EffectList.EffectData effect) => effect.m_prefab.GetComponentInChildren<AudioSource>(true) != null;

        /// <summary>
        /// Null entries and entries without a prefab are skipped before the test runs, so tests may
        /// read m_prefab freely. An empty result comes back as null rather than an empty list, so
        /// the callers' ?.Create does nothing.
        /// </summary>
        static EffectList Keep(EffectList borrowed, Predicate<EffectList.EffectData> keep)
        {
            if (borrowed == null || borrowed.m_effectPrefabs == null)
            {
                return null;
            }
            var kept = new List<EffectList.EffectData>(borrowed.m_effectPrefabs.Length);
            foreach (var effect in borrowed.m_effectPrefabs)
            {
                if (effect != null && effect.m_prefab != null && keep(effect))
                {
                    kept.Add(effect);
                }
            }
            return kept.Count == 0 ? null : new EffectList { m_effectPrefabs = kept.ToArray() };
        }
    }
}
