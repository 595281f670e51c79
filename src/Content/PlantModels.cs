using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using Ragnaroll.Assets;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content;

/// <summary>Gives the custom plants their own modelling.
///
/// A strain was drawn with the carrot's model: hemp next to carrot was both false and a missed identity.
/// This takes what a strain holds against the model, by rebinding it, without any copy of the visual
/// prefab: the shared component and the pickable, the layer, the collider and the sound are the body's,
/// and only the model differs.
///
/// One model per stage, named <c>plant_</c> plus stage plus '<c>_</c>' plus strain plus '<c>_</c>' plus
/// variant index. A variant is a whole model — its own mesh and its own texture —, drawn per plant from a
/// hash of where it stands: deterministic, no RNG state, the same at every client. A strain
/// without its own model falls back on its family's; the vanilla model remains as the ultimate one.
///
/// The atlas is the model's unless the strain has its own: the model provides the shapes, the atlas the
/// colours.</summary>
internal static class PlantModels
{
    // Per stage, the two prefabs each carry in m_healthy and m_unhealthy.
    private static readonly AccessTools.FieldRef<Plant, GameObject> Healthy =
        AccessTools.FieldRefAccess<Plant, GameObject>("m_healthy");
    private static readonly AccessTools.FieldRef<Plant, GameObject> Unhealthy =
        AccessTools.FieldRefAccess<Plant, GameObject>("m_unhealthy");
    private static readonly AccessTools.FieldRef<Plant, GameObject> HealthyGrown =
        AccessTools.FieldRefAccess<Plant, GameObject>("m_healthyGrown");
    private static readonly AccessTools.FieldRef<Plant, GameObject> UnhealthyGrown =
        AccessTools.FieldRefAccess<Plant, GameObject>("m_unhealthyGrown");

    // One material per (model, atlas, health), shared by every plant of the strain.
    private static readonly Dictionary<string, Material> Materials = [];

    // Variant meshes by the mesh they replace: PlantVariation finds its own model's variants
    // from a growing plant's initial model, without naming a strain.
    private static readonly Dictionary<Mesh, Mesh[]> Variants = [];

    /// <summary>The other variants of a variant-0 model (itself included), null for a stage without
    /// variants.</summary>
    internal static Mesh[] VariantsOf(Mesh mesh) => mesh != null && Variants.TryGetValue(mesh, out Mesh[] all) ? all : null;

    /// <summary>
    /// Rebinds the four visual slots of a strain's sapling to its sprout and grown models, variant
    /// 0 in each. Both stages are needed. If either is missing, or the carrot template is, the
    /// prefab is left vanilla and untouched.
    /// </summary>
    internal static void DressSapling(GameObject prefab, Strain strain)
    {
        List<GameObject> sprout = Models("sprout", strain);
        List<GameObject> grown = Models("grown", strain);
        if (sprout.Count == 0 || grown.Count == 0) return;
        if (!TryGetTemplate(out Renderer template, out Color sickTint)) return;
        GameObject model = sprout[0];
        GameObject grownModel = grown[0];

        Plant plant = prefab.GetComponent<Plant>();
        GameObject[] slots =
        [
            Healthy(plant), Unhealthy(plant),
            HealthyGrown(plant), UnhealthyGrown(plant),
        ];
        // Every slot is checked before anything is stripped, so a missing one leaves the prefab
        // whole.
        foreach (GameObject slot in slots)
        {
            if (slot == null)
            {
                Log.Error($"« sapling_carrot » n'a plus ses quatre emplacements visuels : « {strain.Id} » garde l'apparence vanilla.");
                return;
            }
        }

        Texture atlas = Atlas(strain, model);
        Texture grownAtlas = Atlas(strain, grownModel);
        // Stripping must come before the grafts. It destroys every MeshRenderer and MeshFilter
        // under the prefab, and if run later it would take the grafted models' too.
        StripRenderers(prefab);
        Graft(slots[0], model, Derive(template, model, atlas, null), template);
        // This is the same model with another material. The sick tint makes a separate cache
        // entry, so healthy and unhealthy plants of one strain never share a material.
        Graft(slots[1], model, Derive(template, model, atlas, sickTint), template);
        Graft(slots[2], grownModel, Derive(template, grownModel, grownAtlas, null), template);
        Graft(slots[3], grownModel, Derive(template, grownModel, grownAtlas, sickTint), template);
        // This runs after the grafts, so the new renderers are the ones gathered into the single
        // LOD.
        RebuildLods(prefab);
        // Variants are keyed by variant 0's mesh. That is the very mesh just grafted, which
        // PlantVariation reads back from each spawned plant.
        RegisterVariants(sprout);
        RegisterVariants(grown);
        prefab.AddComponent<PlantVariation>();
        Log.Debug($"« {strain.Id} » : modèles {model.name} et {grownModel.name}, "
            + $"{sprout.Count} et {grown.Count} variantes, atlas {grownAtlas.name}.");
    }

    /// <summary>
    /// Dresses a ripe crop with its ripe model. slotOf is called only once both checks pass, so a
    /// slot it creates never stays on a prefab left vanilla. height is the model's top in mesh
    /// units, and 0 when this returns false.
    /// </summary>
    internal static bool DressPickable(GameObject prefab, Strain strain, Func<GameObject> slotOf, out float height)
    {
        height = 0f;
        List<GameObject> mature = Models("ripe", strain);
        if (mature.Count == 0) return false;
        if (!TryGetTemplate(out Renderer template, out _)) return false;
        GameObject model = mature[0];
        GameObject slot = slotOf();
        StripRenderers(prefab);
        Graft(slot, model, Derive(template, model, Atlas(strain, model), null), template);
        RebuildLods(prefab);
        RegisterVariants(mature);
        prefab.AddComponent<PlantVariation>();
        height = Height(model);
        return true;
    }

    // --- items (bud, seed, joint like the strain, inert paper like the workshop's) ---------------

    // The item's looking model, and a box collider that follows the model, whatever its own size.
    //
    // The joint also gets a trigger box of at least aimSize on each side, so the crosshair finds it.
    internal static void DressBudItem(GameObject prefab, Strain strain) =>
        DressItem(prefab, "item_bud", "Barley", strain.Id, strain);

    /// <summary>
    /// Seeds, joint and paper pass no strain for the atlas, so they keep their model's own texture.
    /// The id only names the owner in the log.
    /// </summary>
    internal static void DressSeedItem(GameObject prefab, Strain strain) =>
        DressItem(prefab, "item_seeds", "CarrotSeeds", strain.Id, null);

    /// <summary>
    /// For example, a joint model of 0.3 × 0.02 × 0.02 gets an aim box of 0.3 × 0.12 × 0.12.
    /// </summary>
    internal static void DressJointItem(GameObject prefab, Strain strain) =>
        DressItem(prefab, "item_joint", "CarrotSeeds", strain.Id, null, aimSize: 0.12f);

    // The workshop's product has no strain: it keeps its model's own atlas.
    internal static void DressPaperItem(GameObject prefab) =>
        DressItem(prefab, "item_paper", "CarrotSeeds", RollingPapers.ItemName, null);

    // The trader's pipe, and none of the strain models of this file.
    /// <summary>The looking model of <c>RagnarollPipe</c>: the trader's own pipe mesh and material under a
    /// <c>visual</c> child of <paramref name="prefab"/>, with a box collider that follows it.</summary>
    /// <returns>The visual, null when the trader's pipe was not found.</returns>
    internal static GameObject DressPipeItem(GameObject prefab)
    {
        SkinnedMeshRenderer pipe = TraderPipe();
        if (pipe == null) return null;

        Mesh mesh = pipe.sharedMesh;
        Vector3 geometricScale = Vector3.one * PipeScale;
        // The offset puts the scaled and turned mesh centre on the prefab's origin. A centre 0.002
        // above the pivot becomes 0.2 after the ×100 scale, and the visual moves back by that much
        // along the turned axis.
        Vector3 offset = -(PipeRest * Vector3.Scale(mesh.bounds.center, geometricScale));

        GameObject visual = new("visual") { layer = prefab.layer };
        visual.transform.SetParent(prefab.transform, false);
        visual.transform.localPosition = offset;
        visual.transform.localRotation = PipeRest;
        visual.transform.localScale = geometricScale;

        // The prefab is stripped before the visual gets its own filter and renderer, which would
        // otherwise be destroyed with the rest.
        StripRenderers(prefab);
        // The skinned mesh is drawn by a plain MeshRenderer with no bones, so it shows the shape
        // the mesh stores.
        visual.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer renderer = visual.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = pipe.sharedMaterial;
        renderer.shadowCastingMode = pipe.shadowCastingMode;
        renderer.receiveShadows = pipe.receiveShadows;

        // The collider must match what is drawn, so it takes the mesh bounds through the same
        // turn, scale and offset as the visual. An aim size of 0 adds no aim box.
        Bounds world = Placed(mesh.bounds, PipeRest, geometricScale, offset);
        FitItemCollider(prefab, world, 0f);

        // The group keeps its previous size and reference point rather than refitting to the pipe.
        RebuildLods(prefab, fitBounds: false);
        Log.Debug($"« RagnarollPipe » : modèle « {mesh.name} » de « Haldor », "
            + $"{world.size.x:0.00} × {world.size.y:0.00} × {world.size.z:0.00} m.");
        return visual;
    }

    /// <summary>
    /// Returns the first active HaldorTheTrader child whose Pipe carries a mesh and a material;
    /// inactive children are skipped. Returns null, with an error logged, when none qualifies.
    /// </summary>
    private static SkinnedMeshRenderer TraderPipe()
    {
        GameObject haldor = PrefabManager.Instance.GetPrefab("Haldor");
        if (haldor != null)
            foreach (Transform child in haldor.transform)
            {
                if (!child.gameObject.activeSelf || child.name != "HaldorTheTrader") continue;
                Transform pipeBase = child.Find("Pipe");
                SkinnedMeshRenderer renderer = pipeBase == null ? null : pipeBase.GetComponent<SkinnedMeshRenderer>();
                if (renderer != null && renderer.sharedMesh != null && renderer.sharedMaterial != null) return renderer;
            }

        Log.Error("Pipe introuvable sur « Haldor » (HaldorTheTrader/Pipe) : « RagnarollPipe » garde l'apparence de « Barley ».");
        return null;
    }

    // A bound moves with its corners: the exact bounds of a rotated box are not its corners' own.
    private static Bounds Placed(Bounds bounds, Quaternion rotation, Vector3 scale, Vector3 offset)
    {
        // Corner 0 seeds the bounds at zero size. Each bit of the loop index picks min or max on
        // one axis, so corner 5 (binary 101) is (max.x, min.y, max.z).
        Vector3 min = bounds.min, max = bounds.max;
        Bounds placed = new(offset + rotation * Vector3.Scale(min, scale), Vector3.zero);
        for (int corner = 1; corner < 8; corner++)
        {
            Vector3 point = new((corner & 1) == 0 ? min.x : max.x,
                (corner & 2) == 0 ? min.y : max.y,
                (corner & 4) == 0 ? min.z : max.z);
            placed.Encapsulate(offset + rotation * Vector3.Scale(point, scale));
        }
        return placed;
    }

    // The pipe's resting turn in the world.
    private static readonly Quaternion PipeRest = Quaternion.Euler(-90f, 0f, 0f);

    // The inventory's photo, not the world's silhouette.
    private static readonly Quaternion PipeIconRotation = Quaternion.AngleAxis(40f, Vector3.forward)
        * Quaternion.AngleAxis(40f, Vector3.right) * Quaternion.AngleAxis(90f, Vector3.up);

    // The icon camera's distance: the default zoom grazed the stem's bottom in the running client.
    private const float PipeIconZoom = 0.85f;

    // The icon's width and height in pixels.
    private const int PipeIconSize = 128;
    /// <summary>
    /// This one value sets the visual's local scale, the offset and the collider, so the three stay
    /// in agreement.
    /// </summary>
    private const float PipeScale = 100f;

    /// <summary>The sprite of the inventory photo of the trader's own pipe, rendered without fog.</summary>
    /// <param name="visual"><c>RagnarollPipe</c>'s visual (<see cref="DressPipeItem"/>).</param>
    /// <returns>The sprite, null if the render failed.</returns>
    internal static Sprite RenderPipeIcon(GameObject visual)
    {
        // The holder is created outside the try so the finally can always destroy it.
        GameObject holder = new("RagnarollPipeIcon");
        // Fog is read before the try so the finally puts back the scene's own setting, even when
        // the render throws.
        bool fog = RenderSettings.fog;
        try
        {
            // A copy under a holder destroyed afterwards, rendered without the cache.
            UnityEngine.Object.Instantiate(visual, holder.transform, worldPositionStays: false);
            RenderSettings.fog = false;
            return RenderManager.Instance.Render(new RenderManager.RenderRequest(holder)
            {
                Rotation = PipeIconRotation, DistanceMultiplier = PipeIconZoom,
                Width = PipeIconSize, Height = PipeIconSize, UseCache = false,
            });
        }
        catch (Exception exception)
        {
            Log.Warning($"Rendu de l'icône de « RagnarollPipe » impossible : {exception}");
            return null;
        }
        finally
        {
            RenderSettings.fog = fog;
            UnityEngine.Object.DestroyImmediate(holder);
        }
    }

    /// <summary>The one graft of an item: its model stands where the body's MeshRenderer did, with the
    /// body's shared material and the atlas of the strain it was cut from (or its own).</summary>
    private static void DressItem(GameObject prefab, string modelName, string templateName, string owner,
        Strain atlasOf, float aimSize = 0)
    {
        // Both lookups come before any change, so a missing model or template body leaves the item
        // vanilla.
        GameObject model = LoadModel(modelName, owner);
        if (model == null) return;

        GameObject template = PrefabManager.Instance.GetPrefab(templateName);
        Renderer body = template == null ? null : template.GetComponentInChildren<MeshRenderer>(true);
        if (body == null)
        {
            Log.Error($"Matériau gabarit introuvable sur « {templateName} » : « {prefab.name} » garde l'apparence vanilla.");
            return;
        }

        Texture atlas = atlasOf != null ? Atlas(atlasOf, model) : model.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
        GameObject slot = new("visual") { layer = prefab.layer };
        slot.transform.SetParent(prefab.transform, false);
        StripRenderers(prefab);
        Graft(slot, model, Derive(body, model, atlas, null, matchHeight: false), body);
        // Graft left the slot at the prefab's origin, unturned and at unit scale, so the mesh's
        // own bounds serve as the prefab's.
        FitItemCollider(prefab, model.GetComponent<MeshFilter>().sharedMesh.bounds, aimSize);
        RebuildLods(prefab, fitBounds: false);
    }

    // --- Loading -------------------------------------------------------------------------------------

    /// <summary>The strain's own variants first, its family's otherwise; empty when neither exists.</summary>
    private static List<GameObject> Models(string stage, Strain strain)
    {
        // Own and family variants never mix: a single own variant hides all of the family's. For
        // stage "ripe" and strain id s, the lookup tries plant_ripe_s_0 and onwards, then the
        // family's lowercased name in the same form.
        List<GameObject> own = LoadVariants($"plant_{stage}_{strain.Id}", strain.Id);
        if (own.Count > 0) return own;
        List<GameObject> family = LoadVariants($"plant_{stage}_{strain.Family.ToString().ToLowerInvariant()}", strain.Id);
        if (family.Count == 0)
            Log.Debug($"Pas de modèle « plant_{stage} » pour « {strain.Id} » : apparence vanilla gardée.");
        return family;
    }

    /// <summary>The variants of a prefix, numbered from 0 up to the first index the pack lacks; a model
    /// that fails to load is skipped.</summary>
    private static List<GameObject> LoadVariants(string prefix, string strainId)
    {
        List<GameObject> models = [];
        // Counting stops at the first index the pack lacks, so with _0, _1 and _3 only two are
        // read. A _1 that fails to load is skipped but counting goes on, giving [_0, _2].
        for (int index = 0; RagnarollAssets.Contains($"{prefix}_{index}"); index++)
            if (LoadModel($"{prefix}_{index}", strainId) is { } model) models.Add(model);
        return models;
    }

    /// <summary>
    /// Callers pass a non-empty list. The first registration of a mesh wins.
    /// </summary>
    private static void RegisterVariants(List<GameObject> models)
    {
        Mesh initial = models[0].GetComponent<MeshFilter>().sharedMesh;
        if (Variants.ContainsKey(initial)) return; // two atlases on one model: one set of variants
        Mesh[] meshes = new Mesh[models.Count];
        for (int index = 0; index < models.Count; index++)
            meshes[index] = models[index].GetComponent<MeshFilter>().sharedMesh;
        Variants[initial] = meshes;
    }

    /// <summary>Null when the pack has no usable model of that name, with its reason in the log.</summary>
    private static GameObject LoadModel(string name, string owner)
    {
        if (!RagnarollAssets.Contains(name))
        {
            Log.Debug($"Pas de modèle « {name} » : « {owner} » garde l'apparence vanilla.");
            return null;
        }
        GameObject model;
        try { model = RagnarollAssets.LoadPrefab(name); }
        catch (Exception exception)
        {
            Log.Error($"Chargement de « {name} » impossible, apparence vanilla gardée : {exception}");
            return null;
        }
        if (model == null) return null;

        MeshFilter filter = model.GetComponent<MeshFilter>();
        MeshRenderer renderer = model.GetComponent<MeshRenderer>();
        // The root must carry a filter and a renderer. The body keeps its own collider, so a model
        // that brings one is refused.
        if (filter == null || renderer == null || model.GetComponentInChildren<Collider>(true) != null)
        {
            Log.Error($"« {name} » doit être un maillage seul, sans collider : modèle ignoré.");
            return null;
        }
        // The texture is checked too, because Atlas and DressItem read mainTexture as the fallback
        // atlas.
        if (filter.sharedMesh == null || renderer.sharedMaterial == null || renderer.sharedMaterial.mainTexture == null)
        {
            Log.Error($"« {name} » n'a pas de maillage, de matériau ou de texture : modèle ignoré.");
            return null;
        }
        return model;
    }

    /// <summary>The strain's own atlas when its pack has one, the model's one otherwise.</summary>
    private static Texture Atlas(Strain strain, GameObject model)
    {
        Texture modelAtlas = model.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
        string name = $"tex_plant_{strain.Id}";
        // A missing strain texture, a null load or a failed load all fall back to the model's
        // atlas.
        if (!RagnarollAssets.Contains(name)) return modelAtlas;
        try { return RagnarollAssets.LoadTexture(name) ?? modelAtlas; }
        catch (Exception exception)
        {
            Log.Error($"Chargement de « {name} » impossible, atlas commun gardé : {exception}");
            return modelAtlas;
        }
    }

    /// <summary>The carrot's own renderer on the gabarit (shadowing, lighting, stream) and the tint of
    /// its unhealthy material.</summary>
    private static bool TryGetTemplate(out Renderer template, out Color sickTint)
    {
        template = null;
        sickTint = Color.white;
        GameObject carrot = PrefabManager.Instance.GetPrefab("sapling_carrot");
        Plant stages = carrot == null ? null : carrot.GetComponent<Plant>();
        GameObject healthy = stages == null ? null : Healthy(stages);
        GameObject unhealthy = stages == null ? null : Unhealthy(stages);
        if (healthy == null || unhealthy == null)
        {
            Log.Error("Matériau gabarit introuvable sur « sapling_carrot » : les modèles Ragnaroll ne sont pas appliqués.");
            return false;
        }

        template = healthy.GetComponentInChildren<Renderer>(true);
        Renderer sickTemplate = unhealthy.GetComponentInChildren<Renderer>(true);
        if (template == null || sickTemplate == null) return false;

        // The sick tint is the colour ratio between the two vanilla materials, channel by channel.
        if (template.sharedMaterial.HasProperty("_Color") && sickTemplate.sharedMaterial.HasProperty("_Color"))
        {
            // For example, healthy (0.8, 0.8, 0.8) and sick (0.6, 0.4, 0.8) give a tint of (0.75,
            // 0.5, 1). Unless both materials have _Color, the tint stays white.
            Color full = template.sharedMaterial.color;
            Color sick = sickTemplate.sharedMaterial.color;
            sickTint = new Color(Ratio(sick.r, full.r), Ratio(sick.g, full.g), Ratio(sick.b, full.b), 1f);
        }
        return true;
    }

    /// <summary>
    /// A near-black healthy channel would divide by almost zero, so it gives 1. The clamp keeps a
    /// sick channel from coming out brighter than the healthy one.
    /// </summary>
    private static float Ratio(float part, float whole) =>
        whole > 0.01f ? Mathf.Clamp01(part / whole) : 1f;

    /// <summary>The template's material with the strain's mesh, atlas and tint — cached by the three:
    /// an unhealthy plant's atlas is tinted even when it has no dedicated model.</summary>
    private static Material Derive(Renderer template, GameObject model, Texture atlas, Color? sickTint,
        bool matchHeight = true)
    {
        // The key uses names only, so models or atlases sharing a name share a material. The first
        // caller's template and matchHeight are kept for that key.
        string key = $"{model.name}|{atlas.name}|{(sickTint.HasValue ? "unhealthy" : "healthy")}";
        if (Materials.TryGetValue(key, out Material shared)) return shared;

        Material material = new(template.sharedMaterial) { name = key.Replace('|', '_'), mainTexture = atlas };
        if (material.HasProperty("_BumpMap")) material.SetTexture("_BumpMap", null); // no strain bakes one, and the template's would date from vanilla
        // Healthy plants get white; sick ones get the channel ratio from TryGetTemplate.
        if (material.HasProperty("_Color")) material.SetColor("_Color", sickTint ?? Color.white);
        // Detail displacement's ceiling: a model standing taller than the vanilla plant would have its
        // top cut away; the vanilla contract for any other height.
        if (matchHeight && material.HasProperty("_Height")) material.SetFloat("_Height", Height(model));

        Materials[key] = material;
        return material;
    }

    /// <summary>
    /// This is the mesh's top in its own units, not its height above the bottom: a mesh from -0.1
    /// to 1.3 gives 1.3.
    /// </summary>
    private static float Height(GameObject model) =>
        model.GetComponent<MeshFilter>().sharedMesh.bounds.max.y;

    /// <summary>
    /// Inactive children are included, so no vanilla mesh keeps drawing beside the graft.
    /// </summary>
    private static void StripRenderers(GameObject prefab)
    {
        foreach (MeshRenderer renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
            UnityEngine.Object.DestroyImmediate(renderer);
        foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(true))
            UnityEngine.Object.DestroyImmediate(filter);
    }

    private static void Graft(GameObject slot, GameObject model, Material material, Renderer template)
    {
        Transform target = slot.transform;
        // The slot is reset so the model's own pivot decides where it stands.
        target.localPosition = Vector3.zero;
        target.localRotation = Quaternion.identity;
        target.localScale = Vector3.one;

        GameObject body = UnityEngine.Object.Instantiate(model, target, worldPositionStays: false);
        body.name = model.name;
        // Every child takes the slot's layer, so the body is culled and hit like the slot it
        // replaces.
        foreach (Transform child in body.GetComponentsInChildren<Transform>(true))
            child.gameObject.layer = slot.layer;

        MeshRenderer renderer = body.GetComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = template.shadowCastingMode; // casts and receives like the vanilla model
        renderer.receiveShadows = template.receiveShadows;
    }

    /// <summary>The item's box follows its model, replacing every collider it had. A positive
    /// <paramref name="aimSize"/> adds a trigger box of at least that size on each side.</summary>
    private static void FitItemCollider(GameObject prefab, Bounds bounds, float aimSize)
    {
        // Every collider, inactive children included, is replaced by the fitted box.
        foreach (Collider collider in prefab.GetComponentsInChildren<Collider>(true))
            UnityEngine.Object.DestroyImmediate(collider);
        BoxCollider box = prefab.AddComponent<BoxCollider>();
        box.center = bounds.center;
        box.size = bounds.size;

        if (aimSize <= 0) return;
        BoxCollider aim = prefab.AddComponent<BoxCollider>(); // after the first: the solid box stays the first collider
        aim.isTrigger = true;
        aim.center = bounds.center;
        aim.size = Vector3.Max(bounds.size, new Vector3(aimSize, aimSize, aimSize));
    }

    /// <summary>
    /// Collapses each LOD group to one level holding every renderer under it. That level keeps the
    /// last vanilla level's cull height, or 0.03 for a group with no levels.
    /// </summary>
    private static void RebuildLods(GameObject prefab, bool fitBounds = true)
    {
        foreach (LODGroup group in prefab.GetComponentsInChildren<LODGroup>(true))
        {
            LOD[] lods = group.GetLODs();
            float fade = lods.Length > 0 ? lods[lods.Length - 1].screenRelativeTransitionHeight : 0.03f;
            // These are read before SetLODs so they can be put back when bounds are not refitted.
            float previousSize = group.size;
            Vector3 previousPoint = group.localReferencePoint;
            group.SetLODs(new[] { new LOD(fade, group.GetComponentsInChildren<Renderer>(true)) });
            if (fitBounds) group.RecalculateBounds(); // the model's own shape, not the vanilla mesh's
            else
            {
                group.size = previousSize;
                group.localReferencePoint = previousPoint;
            }
        }
    }
}
