// Stand-in for the Unity engine, written for this project: colliders, bodies, rendering state and
// the other components that the scripts use. Nothing is drawn: rendering state is only kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;

        // Half the size of the collider in the world; a plain collider is a point.
        internal virtual float extent { get { return 0; } }

        public Bounds bounds
        {
            get { return new Bounds { center = transform.position }; }
        }

        // Hits the surface of the collider from outside, within maxDistance.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 offset = ray.origin - bounds.center;
            float b = Vector3.Dot(offset, ray.direction);
            float c = Vector3.Dot(offset, offset) - extent * extent;
            float discriminant = b * b - c;
            if (c <= 0 || discriminant < 0)
            {
                return false;
            }
            float distance = -b - Mathf.Sqrt(discriminant);
            if (distance < 0 || distance > maxDistance)
            {
                return false;
            }
            hitInfo.distance = distance;
            hitInfo.point = ray.GetPoint(distance);
            hitInfo.collider = this;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float extent
        {
            get
            {
                Vector3 scale = transform.localScale;
                return radius * System.Math.Max(System.Math.Abs(scale.x), System.Math.Max(System.Math.Abs(scale.y), System.Math.Abs(scale.z)));
            }
        }
    }

    public enum ForceMode { Acceleration, Impulse }

    // Moved by its velocity, slowed by its drag, each fixed step; no gravity and no collision response.
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1;
        public float drag;

        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += mode == ForceMode.Impulse ? force / mass : force * Engine.fixedDeltaTime;
        }
    }

    public class Collision
    {
        public Collider collider;
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    // Keeps what is set so that it can be read back.
    public class Material : Object
    {
        private Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Texture2D mainTexture;

        public void SetVector(string propertyName, Vector4 vector) { vectors[propertyName] = vector; }
        public Vector4 GetVector(string propertyName) { return vectors[propertyName]; }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return colors[propertyName]; }
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override void copied()
        {
            material = new Material();
        }
    }

    public class Projector : Component
    {
        public float fieldOfView;
    }

    public class Light : Component
    {
        public float spotAngle;
    }

    // The stand-in's world has no terrain.
    public class Terrain : Component
    {
        public static Terrain activeTerrain { get { return null; } }
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, ~0);
        }

        // Every live collider, triggers included, whose bounds meet the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Engine.colliders())
            {
                if (((1 << collider.gameObject.layer) & layerMask) != 0
                    && Vector3.Distance(collider.bounds.center, position) <= radius + collider.extent)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        // The nearest collider that the ray hits within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool hitAny = false;
            foreach (Collider collider in Engine.colliders())
            {
                RaycastHit hit;
                if (collider.Raycast(ray, out hit, maxDistance) && (!hitAny || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    hitAny = true;
                }
            }
            return hitAny;
        }
    }

    // Assets are put in by the host side and are not in the scene.
    public static class Resources
    {
        private static Dictionary<string, Object> assets = new Dictionary<string, Object>(System.StringComparer.OrdinalIgnoreCase);

        public static void Add(string path, Object asset)
        {
            GameObject gameObject = asset as GameObject;
            if ((object)gameObject != null)
            {
                foreach (Transform part in gameObject.GetComponentsInChildren<Transform>())
                {
                    Engine.scene.Remove(part.gameObject);
                }
            }
            assets[path] = asset;
        }

        public static Object Load(string path)
        {
            Object asset;
            return assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static Object Load(string path, System.Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.time; } }
        public static float fixedTime { get { return (float)Engine.time; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            System.Console.WriteLine("Error: " + message);
        }

        // Draws nothing: there is no renderer.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
