using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Cultivation
{
    /// <summary>
    /// Pollinisation croisee : cherche le cepage de la plante voisine la plus proche, autre que
    /// celui de la plante mure.
    /// </summary>
    internal static class Pollination
    {
        /// <summary>
        /// Couches physiques des colliders des prefabs indexes, utilisees par l’<c>OverlapSphere</c>.
        /// </summary>
        private static int _mask;

        /// <summary>
        /// Ajoute à <see cref="_mask"/> les couches des colliders que <c>prefab</c> déclare sur
        /// lui-même ou ses enfants.
        /// </summary>
        internal static void IndexLayers(GameObject prefab)
        {
            if (prefab == null) return;
            foreach (Collider collider in prefab.GetComponentsInChildren<Collider>(includeInactive: true))
            {
                // Each layer is added once, and only new layers are logged.
                int bit = 1 << collider.gameObject.layer;
                if ((_mask & bit) == 0)
                {
                    _mask |= bit;
                    Log.Debug($"Pollinisation : couche « {LayerMask.LayerToName(collider.gameObject.layer)} », "
                              + $"depuis « {prefab.name} ».");
                }
            }
        }

        /// <summary>
        /// The buffer is shared across calls. Colliders beyond 128 are not returned.
        /// </summary>
        private static readonly Collider[] Colliders = new Collider[128];

        /// <summary>Cepage de la plante voisine la plus proche dans le rayon configure.</summary>
        internal static string NearestOtherStrain(GameObject grown, string ownStrainId)
        {
            // A mask of 0 means no prefab layers were indexed, so the sphere could match nothing.
            if (grown == null || _mask == 0) return string.Empty;

            float radius = ModConfig.PollinationRadius.Value;
            if (radius <= 0f) return string.Empty;

            Vector3 position = grown.transform.position;
            int found = Physics.OverlapSphereNonAlloc(position, radius, Colliders, _mask);
            // A full buffer means more colliders may have been in range than were returned.
            if (found == Colliders.Length)
                Log.Warning($"Plus de {found} colliders autour d'une plante mûre : "
                            + "la voisine la plus proche a pu être manquée.");
            string nearest = string.Empty;
            float nearestSqr = float.MaxValue;

            for (int i = 0; i < found; i++)
            {
                // Distance is taken from the ZNetView root, not the collider, so several colliders
                // of one plant measure the same. The strict comparison keeps the first of them.
                ZNetView view = Colliders[i].GetComponentInParent<ZNetView>();
                Strain strain = StrainRegistry.FromZNetView(view);
                // Colliders without a strain and plants of the ripe plant's own strain are
                // skipped.
                if (strain == null || strain.Id == ownStrainId) continue;

                float sqr = (view.transform.position - position).sqrMagnitude;
                if (sqr >= nearestSqr) continue;

                nearestSqr = sqr;
                nearest = strain.Id;
            }

            return nearest;
        }
    }
}
