// Stand-in for Unity's physics types (UnityEngine): colliders are plain data, LayerMask names the
// layers the stand-in host uses, and Physics.OverlapSphereNonAlloc finds the colliders of live
// objects whose layer is in the mask and whose position lies within the radius (distance between
// positions; collider shapes are not intersected).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    // direction is the capsule's axis: 0 for X, 1 for Y, 2 for Z.
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public struct LayerMask
    {
        // The game's names of the layers the stand-in host puts objects on; "" for any other.
        public static string LayerToName(int layer) => layer switch
        {
            0 => "Default",
            1 => "item",
            2 => "piece",
            3 => "piece_nonsolid",
            4 => "UI",
            _ => ""
        };
    }

    public static class Physics
    {
        // Fills results in the order the engine lists colliders, up to the array's length.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (count < results.Length && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && (collider.transform.position - position).sqrMagnitude <= radius * radius)
                {
                    results[count++] = collider;
                }
            }
            return count;
        }
    }
}
