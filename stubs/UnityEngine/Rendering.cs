// Stand-in for Unity's rendering side: blank textures, sprites, materials, shaders, renderers, cameras, colliders, particles.
using System;
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Pixels are not stored: SetPixel and Apply do nothing in this stub, unlike Unity, where
        /// they write to the texture.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }
    public class RenderTexture : Texture { }
    public static class Graphics
    {
        /// <summary>
        /// Blit copies nothing here, unlike Unity, which draws the source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; } = new Texture2D();
    }
    public class Shader : Object
    {
        /// <summary>
        /// An unknown name still gives a new shader here, whereas Unity returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        public Material(Shader shader) { }
        public Texture mainTexture { get; set; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
    }

    /// <summary>A blank renderer draws a unit quad: its bounds are the transform's position and scale.</summary>
    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get => _material ??= new Material(null); set => _material = value; }
        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, new Vector3(1, 1, 0)));
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }

    /// <summary>A blank collider is a unit box: its bounds are the transform's position and scale.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class BoxCollider : Collider { }

    /// <summary>Orthographic camera looking along +z; screen size from Screen.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public float aspect => (float)Screen.width / Screen.height;
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f) * Screen.width, ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * Screen.height, p.z - c.z);
        }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }
}
