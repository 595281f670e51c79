// Stand-in for Unity's physics types (UnityEngine): colliders are plain data, layers come from a
// small fixed table of the names the stand-in host uses, and Physics.OverlapSphereNonAlloc finds the
// enabled colliders of live objects whose layer is in the mask and whose position lies within the
// radius (distance between positions; collider shapes are not intersected).
using System;

namespace UnityEngine
{
    /// <summary>A collider's serialized state: enabled and isTrigger.</summary>
    public class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private bool m_IsTrigger;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private Vector3 m_Size = new Vector3(1f, 1f, 1f);

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }

    /// <summary>direction is the capsule's axis: 0 for X, 1 for Y, 2 for Z.</summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        [SerializeField]
        private float m_Height = 2f;

        [SerializeField]
        private int m_Direction = 1;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }
    }

    /// <summary>
    /// A set of layers as a bit mask. The layer names are a fixed table: Unity's built-in layers
    /// and the game layers the stand-in host puts objects on.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] s_Names = BuildNames();

        [SerializeField]
        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int mask)
        {
            LayerMask result = new LayerMask();
            result.m_Mask = mask;
            return result;
        }

        /// <summary>The layer's name, or an empty string for a layer without one.</summary>
        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_Names.Length)
            {
                return "";
            }
            return s_Names[layer] ?? "";
        }

        /// <summary>The layer of that name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            for (int i = 0; i < s_Names.Length; i++)
            {
                if (s_Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[9] = "character";
            names[10] = "piece";
            names[11] = "piece_nonsolid";
            names[12] = "item";
            names[13] = "Default_small";
            names[15] = "static_solid";
            names[16] = "terrain";
            return names;
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;

        /// <summary>
        /// Fills results with the enabled colliders of live objects whose GameObject layer is in
        /// layerMask and whose transform position is within radius of position, in the order the
        /// engine lists them, up to the array's length. Returns how many were written.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (radius < 0f)
            {
                return 0;
            }

            float radiusSqr = radius * radius;
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (count >= results.Length)
                {
                    break;
                }
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                int layer = collider.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0)
                {
                    continue;
                }
                if ((collider.transform.position - position).sqrMagnitude > radiusSqr)
                {
                    continue;
                }
                results[count++] = collider;
            }
            return count;
        }
    }
}
