using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content;

/// <summary>Gives a custom plant its own variant, turn and size among the models of its stage.
///
/// Every plant of a stage shares one prefab and so one mesh; the variants registered by
/// <see cref="PlantModels"/> are keyed by that mesh, and this swaps it per plant. A ripe crop is also
/// sized by the tier of its harvest.
///
/// This is drawn from a hash of the plant's position when it spawns: deterministic, no RNG state,
/// server and every client alike.</summary>
internal sealed class PlantVariation : MonoBehaviour
{
    private const float GrowingSpread = 0.1f;
    private const float RipeSpread = 0.04f;
    private const float MinScale = 0.9f; // a tier can shrink; the model must not collapse

    /// <summary>
    /// An instance without a valid ZNetView keeps the prefab's model, turn and size.
    /// </summary>
    private void Start()
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return;

        // One hash is used in separate bits: bits 20–29 set the size, bits 8–19 the turn, and the
        // low bits the variant.
        uint hash = Hash(transform.position);
        bool ripe = GetComponent<Pickable>() != null;
        // A crop's tier shows in its size: ripe only, where the model is what the drop
        // is, never the stem.
        float scale = Mathf.Max(MinScale, ripe
            ? TierScale(nview) * Spread(hash >> 20, RipeSpread)
            : Spread(hash >> 20, GrowingSpread));
        // The model is not round: a crop must not stand on a compass bearing.
        Quaternion turn = Quaternion.Euler(0f, (hash >> 8 & 0xFFFu) * (360f / 4096f), 0f);

        foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>(true))
        {
            Mesh[] variants = PlantModels.VariantsOf(filter.sharedMesh);
            if (variants == null) continue; // vanilla model of an unvaried stage: untouched
            filter.sharedMesh = variants[hash % (uint)variants.Length];
            Transform model = filter.transform;
            // This sets the world rotation, so the turn ignores the plant's and the slot's own.
            model.rotation = turn;
            model.localScale = new Vector3(scale, scale, scale);
        }

        // The pick's capsule follows the drawn shape — the crosshair measures the mesh.
        if (ripe) FitPickCapsule(scale);

        // The new mesh and size change the group's bounds.
        foreach (LODGroup group in GetComponentsInChildren<LODGroup>(true)) group.RecalculateBounds();
    }

    /// <summary>
    /// Runs once per instance. At scale 1.1, a height of 1 and a centre y of 0.5 become 1.1 and
    /// 0.55. The radius is kept.
    /// </summary>
    private void FitPickCapsule(float scale)
    {
        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        if (capsule == null) return; // a crop without a capsule
        capsule.height *= scale;
        capsule.center *= scale;
    }

    /// <summary>Deterministic over the position alone (integer millimetres): a plant does not move, and
    /// "the same plant" is a position.</summary>
    private static uint Hash(Vector3 position)
    {
        // Height is ignored, and 1.2344 m rounds to 1234.
        int x = Mathf.RoundToInt(position.x * 1000f);
        int z = Mathf.RoundToInt(position.z * 1000f);
        unchecked
        {
            // The casts need unchecked because these constants exceed int.MaxValue. The
            // multiplications wrap around.
            int h = (x * (int)0x9E3779B1) ^ (z * (int)0x85EBCA77);
            h = (h ^ (int)((uint)h >> 16)) * (int)0x85EBCA6B;
            h = (h ^ (int)((uint)h >> 13)) * (int)0xC2B2AE35;
            return (uint)(h ^ (int)((uint)h >> 16));
        }
    }

    /// <summary>Ten bits around one, symmetrical over 1 ± <paramref name="spread"/>.</summary>
    private static float Spread(uint bits, float spread) =>
        1f + spread * ((bits & 1023u) / 1023f * 2f - 1f);

    /// <summary>The gathered crop's tier size — the harvest's quality read from the
    /// plant's state.</summary>
    private static float TierScale(ZNetView nview)
    {
        Strain strain = StrainRegistry.FromZNetView(nview);
        PlantState state = PlantState.From(nview);
        if (strain == null || state == null) return 1f;
        return HarvestOutcome.Of(state, strain).Tier switch
        {
            Tier.Poor => 0.92f,
            Tier.Superior => 1.10f,
            Tier.Legendary => 1.20f,
            _ => 1f,
        };
    }
}
