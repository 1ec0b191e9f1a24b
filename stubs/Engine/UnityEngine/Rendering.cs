// Engine stand-in: renderers, the camera, animators, 2D physics, canvases and fonts. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [NonSerialized] bool visible;

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }

        // OnBecameVisible and OnBecameInvisible follow the object's position in the main camera's view.
        internal override void EngineUpdate()
        {
            if (!enabled)
                return;
            Camera camera = Camera.main;
            // Unity tests the renderer's bounds against every camera, including the scene view,
            // not the object's position in the main camera alone.
            bool now = camera != null && camera.InView(transform.position);
            if (now == visible)
                return;
            visible = now;
            Host.SendMessage(gameObject, now ? "OnBecameVisible" : "OnBecameInvisible");
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        internal const float screenWidth = 1920, screenHeight = 1080;

        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        public float aspect => screenWidth / screenHeight;

        public static Camera main
        {
            get
            {
                Camera[] cameras = FindObjectsOfType<Camera>();
                // Unity's Camera.main gives null when no enabled camera is tagged MainCamera; this
                // stub falls back to any enabled camera.
                return Array.Find(cameras, c => c.enabled && c.tag == "MainCamera") ?? Array.Find(cameras, c => c.enabled);
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 center = transform.position;
            return new Vector3(center.x + (position.x / screenWidth * 2 - 1) * orthographicSize * aspect,
                center.y + (position.y / screenHeight * 2 - 1) * orthographicSize, center.z + position.z);
        }

        internal bool InView(Vector3 point)
        {
            Vector3 center = transform.position;
            return Math.Abs(point.x - center.x) <= orthographicSize * aspect && Math.Abs(point.y - center.y) <= orthographicSize;
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3 c = camera.transform.position;
            float halfWidth = camera.orthographicSize * camera.aspect, halfHeight = camera.orthographicSize;
            return new[]
            {
                new Plane(Vector3.right, c - Vector3.right * halfWidth),
                new Plane(-Vector3.right, c + Vector3.right * halfWidth),
                new Plane(Vector3.up, c - Vector3.up * halfHeight),
                new Plane(-Vector3.up, c + Vector3.up * halfHeight),
                new Plane(Vector3.forward, c + Vector3.forward * camera.nearClipPlane),
                new Plane(-Vector3.forward, c + Vector3.forward * camera.farClipPlane)
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 farthest = bounds.center + new Vector3(p.normal.x >= 0 ? e.x : -e.x, p.normal.y >= 0 ? e.y : -e.y, p.normal.z >= 0 ? e.z : -e.z);
                if (p.GetDistanceToPoint(farthest) < 0)
                    return false;
            }
            return true;
        }
    }

    // Records the triggers and bools it is given; no animation runs.
    public class Animator : Behaviour
    {
        [NonSerialized] public readonly List<string> triggers = new List<string>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float gravityScale = 1f;
        public Vector2 velocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // Unity divides a force by the body's mass; this stub has no mass, so it acts as if
            // the mass were one.
            velocity += mode == ForceMode2D.Impulse ? force : force * Time.deltaTime;
        }

        internal override void EngineUpdate()
        {
            if (isKinematic)
                return;
            velocity += new Vector2(0, -9.81f) * gravityScale * Time.deltaTime;
            transform.position += (Vector3)(velocity * Time.deltaTime);
        }
    }

    public class Canvas : Behaviour { }

    public class Font : Object
    {
        public string path { get; private set; }

        public Font(string name)
        {
            path = name;
            this.name = System.IO.Path.GetFileNameWithoutExtension(name);
        }
    }
}
