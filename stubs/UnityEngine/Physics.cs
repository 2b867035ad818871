// Stand-in for Unity's physics and camera: box colliders as boxes along the world axes,
// raycasts against them, and an orthographic camera that looks straight down on the table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 worldSize = Vector3.Scale(size, scale);
                return new Bounds(transform.position + Vector3.Scale(center, scale),
                    new Vector3(Math.Abs(worldSize.x), Math.Abs(worldSize.y), Math.Abs(worldSize.z)));
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Environment" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(new Ray(origin, direction), maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[hits.Count - 1] : new RaycastHit();
            return hits.Count > 0;
        }

        // The hits farthest first, so the nearest one is last
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            // The mask ~0 includes the Ignore Raycast layer, while Unity's RaycastAll without a
            // mask uses DefaultRaycastLayers, which leaves that layer out.
            return Cast(ray, float.PositiveInfinity, ~0).ToArray();
        }

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                BoxCollider box = go.GetComponent<BoxCollider>();
                if (box != null && box.enabled && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0
                    && Enters(ray, box.bounds, out float distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = box, distance = distance, point = ray.origin + ray.direction * distance });
                }
            }
            hits.Sort((a, b) => b.distance.CompareTo(a.distance));
            return hits;
        }

        // Where the ray enters the box; a box that holds the ray's origin is not hit
        private static bool Enters(Ray ray, Bounds box, out float distance)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { box.min.x, box.min.y, box.min.z };
            float[] max = { box.max.x, box.max.y, box.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-8f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - origin[i]) / direction[i];
                float t2 = (max[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far && near > 0;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        public static Camera main
        {
            get
            {
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("MainCamera");
                // Takes the first tagged object's Camera, enabled or not, and null if that object
                // has none; Unity returns the first enabled Camera tagged MainCamera.
                return tagged.Length > 0 ? tagged[0].GetComponent<Camera>() : null;
            }
        }

        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public Rect pixelRect
        {
            get { return new Rect(0, 0, Screen.width, Screen.height); }
        }

        private float UnitsPerPixel
        {
            get { return 2f * orthographicSize / Screen.height; }
        }

        // Screen x to world x, screen y to world z, the distance below the camera to world y
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The orthographic flag is not read: the mapping stays orthographic even when it is
            // false, unlike Unity, which projects in perspective then.
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
                eye.y - position.z,
                eye.z + (position.y - Screen.height / 2f) * UnitsPerPixel);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3((position.x - eye.x) / UnitsPerPixel + Screen.width / 2f,
                (position.z - eye.z) / UnitsPerPixel + Screen.height / 2f,
                eye.y - position.y);
        }
    }
}
