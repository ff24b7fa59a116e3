// Stand-in for the Unity engine's physics: axis-aligned box colliders, trigger contacts and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Behaviour
    {
        /// <summary>
        /// New colliders start as triggers here, while in Unity isTrigger starts false.
        /// </summary>
        public bool isTrigger = true;

        internal virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // The Rigidbody that carries this collider: on its object or a parent.
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds bounds
        {
            // The box ignores the object's rotation, where Unity's bounds enclose the rotated box.
            get { var s = transform.lossyScale; return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, s)); }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity;
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size / 2; max = center + size / 2; }

        public bool Intersects(Bounds o)
        {
            return min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform { get { return collider.transform; } }
    }

    public static class Physics
    {
        private static List<Collider> Active()
        {
            var list = new List<Collider>();
            foreach (var go in Engine.Objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is Collider col && col.enabled) list.Add(col);
            return list;
        }

        // Sends OnTriggerEnter to both objects when a collider of a rigidbody starts to overlap another.
        internal static void Contacts(HashSet<(Collider, Collider)> touching)
        {
            var all = Active();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in all)
            {
                var body = a.attachedRigidbody;
                if (body == null) continue;
                var box = a.bounds;
                foreach (var b in all)
                {
                    if (b == a || b.attachedRigidbody == body || !box.Intersects(b.bounds)) continue;
                    if (b.attachedRigidbody != null && now.Contains((b, a))) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
                    Engine.Send(a.gameObject, "OnTriggerEnter", b);
                    if (!b.destroyed && b.gameObject.activeInHierarchy) Engine.Send(b.gameObject, "OnTriggerEnter", a);
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            float best = maxDistance;
            foreach (var c in Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.bounds;
                // With near starting at 0, a ray whose origin lies inside a box hits it at
                // distance 0, where Unity's Raycast skips colliders that contain the origin.
                float near = 0f, far = best;
                if (!Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, ref near, ref far)
                    || !Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, ref near, ref far)
                    || !Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, ref near, ref far)) continue;
                best = near;
                hit = new RaycastHit { collider = c, distance = near, point = ray.origin + ray.direction * near };
            }
            return hit.collider != null;
        }

        private static bool Slab(float origin, float dir, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(dir) < 1e-6f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
            near = Math.Max(near, t1);
            far = Math.Min(far, t2);
            return near <= far;
        }
    }
}
