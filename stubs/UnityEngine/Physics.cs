// Stand-in for Unity's engine (UnityEngine), not Unity itself: raycasts against the scene's active box colliders.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    // An axis-aligned box: center and size about its transform's position.
    public class BoxCollider : Component
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public struct RaycastHit
    {
        public BoxCollider collider;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        // The nearest hit within maxDistance among the active box colliders on the mask's layers; a ray that starts inside a box does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            direction = direction.normalized;
            foreach (var sceneObject in PlayerLoop.sceneObjects)
            {
                var box = sceneObject.GetComponent<BoxCollider>();
                if (box == null || !sceneObject.activeSelf || (layerMask & (1 << sceneObject.layer)) == 0)
                {
                    continue;
                }
                // Boxes stay axis-aligned here and ignore the transform's rotation, which Unity's
                // BoxCollider turns with.
                Vector3 min = box.transform.position + box.center - box.size / 2, max = min + box.size;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                if (Slab(origin.x, direction.x, min.x, max.x, ref enter, ref exit) && Slab(origin.y, direction.y, min.y, max.y, ref enter, ref exit)
                    && Slab(origin.z, direction.z, min.z, max.z, ref enter, ref exit) && enter >= 0 && enter <= maxDistance && (!found || enter < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = box, point = origin + direction * enter, distance = enter };
                }
            }
            return found;
        }

        static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-8f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }
}
