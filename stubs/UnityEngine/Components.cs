// Stand-in for the Unity engine's built-in components, input, layers and a plain physics step:
// gravity, the ground plane y = 0 and raycasts against it. No collisions between bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center;
    }

    public class MeshCollider : Collider { }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode) =>
            velocity += mode == ForceMode.VelocityChange ? force : force / mass * Time.fixedDeltaTime;

        // The lowest point of the body above its position, from its own enabled collider.
        internal float Bottom()
        {
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule && capsule.enabled) return capsule.center.y - capsule.height / 2f;
            BoxCollider box = GetComponent<BoxCollider>();
            if (box && box.enabled) return box.center.y - box.size.y / 2f;
            return 0f;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class LineRenderer : Renderer
    {
        readonly Dictionary<int, Vector3> points = new Dictionary<int, Vector3>();
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class Material : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float spotAngle;
        public float range;
        public float intensity;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        // Only the ground plane y = 0 is hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            Vector3 dir = direction.normalized;
            hit = default;
            if (dir.y >= 0f || origin.y < 0f || origin.y / -dir.y > maxDistance) return false;
            hit.point = origin + dir * (origin.y / -dir.y);
            hit.point.y = 0f;
            hit.normal = Vector3.up;
            return true;
        }

        internal static void Step()
        {
            foreach (GameObject root in Engine.Roots)
                foreach (Rigidbody body in root.GetComponentsInChildren<Rigidbody>(false).Where(b => !b.isKinematic))
                {
                    if (body.useGravity) body.velocity += new Vector3(0f, -9.81f, 0f) * Time.fixedDeltaTime;
                    Vector3 p = body.transform.position + body.velocity * Time.fixedDeltaTime;
                    float bottom = body.Bottom();
                    if (p.y + bottom <= 0f)
                    {
                        p.y = -bottom;
                        if (body.velocity.y < 0f) body.velocity.y = 0f;
                    }
                    body.transform.position = p;
                }
            Engine.Triggers();
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "Environment", "Outdoors", "Invisible" };
        static readonly int[] numbers = { 0, 8, 25, 31 };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(names, name) is int i && i >= 0 ? numbers[i] : -1;
        public static string LayerToName(int layer) => Array.IndexOf(numbers, layer) is int i && i >= 0 ? names[i] : "";
    }

    public enum KeyCode { A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>The host presses a key: GetKeyDown is true for it in the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        internal static void EndOfFrame() => pressed.Clear();
    }
}
