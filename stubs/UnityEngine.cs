// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI): only the members the plug-in and
// the example use. No renderer runs here; textures keep their pixels in memory, and FrameRunner
// plays the engine's part of calling Update once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        public string name { get; set; } = "";

        public Object() { live.Add(this); }

        public static implicit operator bool(Object obj) => (object)obj != null && !obj.destroyed;

        /// <summary>
        /// Unity only marks the object and destroys it after the current frame's updates, but this
        /// stub removes it from the live list and makes it test false at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj == null) return;
            obj.destroyed = true;
            live.Remove(obj);
        }

        internal static T[] Live<T>() => live.OfType<T>().ToArray();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The engine's player loop: each frame advances the clock, then calls Update on every live MonoBehaviour.</summary>
    public static class FrameRunner
    {
        public static void Run(int frames, float frameLength)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Time.unscaledTime += frameLength;
                // Unlike Unity, this loop also sends Update to disabled behaviours, and it never
                // sends Start.
                foreach (MonoBehaviour behaviour in Object.Live<MonoBehaviour>())
                    if (behaviour) behaviour.Send("Update");
            }
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name = "GameObject") { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            component.Send("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The stub's GameObject has no active flag, so unlike Unity this depends only on enabled
        /// and on destruction.
        /// </summary>
        public bool isActiveAndEnabled => enabled && this;
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    /// <summary>A texture's pixels as the GPU holds them, bottom row first.</summary>
    public class Texture : Object
    {
        internal Color32[] gpuPixels;

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; } }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            gpuPixels = new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
            : base(width, height) { pixels = new Color32[width * height]; }

        public Color32[] GetPixels32()
        {
            if (pixels == null) throw new ArgumentException("Texture '" + name + "' is not readable");
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (pixels == null) throw new ArgumentException("Texture '" + name + "' is not readable");
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must be width * height");
            colors.CopyTo(pixels, 0);
        }

        /// <summary>Uploads the pixels; makeNoLongerReadable drops the CPU copy, as the engine does.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (pixels == null) throw new InvalidOperationException("Texture '" + name + "' is not readable");
            pixels.CopyTo(gpuPixels, 0);
            if (makeNoLongerReadable) pixels = null;
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null) throw new InvalidOperationException("No active render texture");
            if (pixels == null) throw new ArgumentException("Texture '" + name + "' is not readable");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fromX = (int)source.x + x, fromY = (int)source.y + y, toX = destX + x, toY = destY + y;
                    if (fromX < from.width && fromY < from.height && toX < width && toY < height)
                        pixels[toY * width + toX] = from.gpuPixels[fromY * from.width + fromX];
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private RenderTexture(int width, int height) : base(width, height) { }

        /// <summary>
        /// Unity reuses temporary textures from a pool and honours depth and format, but this stub
        /// ignores both and always builds a new texture, which ReleaseTemporary destroys.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static class Graphics
    {
        /// <summary>Copies the source into the target, scaled to the target's size (nearest pixel).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.gpuPixels[y * dest.width + x] =
                        source.gpuPixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}
