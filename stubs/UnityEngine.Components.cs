// Stand-in for Unity's built-in components (UnityEngine): colliders, contacts, 2D rigidbodies,
// sprites, animation, text meshes and the camera. No physics or rendering runs: they keep the state
// the scripts set, and the host raises contacts (Engine.Contact).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A box collider used for its bounds: centred on the object, of the given size.</summary>
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
        public Bounds bounds { get { return new Bounds(transform.position, size); } }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Rigidbody2D rigidbody;
        public ContactPoint2D[] contacts;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
        {
            velocity += force / mass;
        }
    }

    /// <summary>A named blank placeholder: no art exists.</summary>
    public class Sprite : Object { }

    public class AnimationClip : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        /// <summary>Every clip that Play started, in order.</summary>
        public readonly List<string> played = new List<string>();
        public bool Play() { played.Add(clip ? clip.name : ""); return clip; }
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get { var go = GameObject.FindWithTag("MainCamera"); return go ? go.GetComponent<Camera>() : null; }
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float perUnit = Screen.height / (2f * orthographicSize);
            Vector3 d = p - transform.position;
            return new Vector3(Screen.width / 2f + d.x * perUnit, Screen.height / 2f + d.y * perUnit, d.z);
        }

        public void Render() { }
    }
}
