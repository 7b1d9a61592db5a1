// Stand-in for Unity's cameras, lights, materials, textures, resources and GL (nothing is rendered;
// GL keeps the last frame's vertices so a run can read what was drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum SpriteMeshType { FullRect, Tight }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Fixed constants, where Unity's are properties that follow the screen or target size.
        /// </summary>
        public const int pixelWidth = 1920, pixelHeight = 1080;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public CameraClearFlags clearFlags;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        // Perspective projection onto a fixed screen: pixels from the bottom left, z the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = pixelHeight / 2f / MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector3(pixelWidth / 2f + v.x / v.z * f, pixelHeight / 2f + v.y / v.z * f, v.z);
        }
    }

    public class Light : Behaviour
    {
        public float range = 10f, intensity = 1f;
        public Color color = Color.white;
    }

    public class LensFlare : Behaviour
    {
        public Color color = Color.white;
        public float brightness = 1f;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class AudioSource : Behaviour { }
    public class LineRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a shader for any name, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string shaderName) => new Shader { name = shaderName };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material(Shader shader) { }
        /// <summary>
        /// The shader argument above is ignored, and SetPass always reports success.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }

        /// <summary>
        /// Clamps coordinates to the edge, so bilinear lookups never wrap, where Unity follows the
        /// texture's wrap mode, which is Repeat by default.
        /// </summary>
        Color Pixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Pixel(x0, y0) * (1 - fx) + Pixel(x0 + 1, y0) * fx;
            Color top = Pixel(x0, y0 + 1) * (1 - fx) + Pixel(x0 + 1, y0 + 1) * fx;
            return bottom * (1 - fy) + top * fy;
        }

        // PNG or JPG into the texture, which takes the image's size; rows run bottom up as in Unity.
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    var d = image.Data;
                    pixels[y * width + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            return true;
        }

        public byte[] EncodeToJPG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    data[i] = (byte)(Math.Clamp(c.r, 0, 1) * 255);
                    data[i + 1] = (byte)(Math.Clamp(c.g, 0, 1) * 255);
                    data[i + 2] = (byte)(Math.Clamp(c.b, 0, 1) * 255);
                    data[i + 3] = (byte)(Math.Clamp(c.a, 0, 1) * 255);
                }
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    // Loads from the Resources folder copied beside the program.
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var dir = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path)));
            var file = dir.Exists ? dir.GetFiles(Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
                return null;
            if (typeof(T) == typeof(TextAsset))
                return new TextAsset { name = path, text = File.ReadAllText(file.FullName) } as T;
            var texture = new Texture2D(2, 2);
            // Only TextAsset and Sprite load, so any other type, Texture2D included, gives null
            // here, where Unity would load it.
            if (typeof(T) != typeof(Sprite) || !texture.LoadImage(File.ReadAllBytes(file.FullName)))
                return null;
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = Path.GetFileName(path);
            return sprite as T;
        }
    }

    public static class GL
    {
        public const int LINES = 1, QUADS = 7;
        public struct Vertex
        {
            public int mode;
            public UnityEngine.Color color;
            public Vector3 position;
        }
        public static readonly List<Vertex> drawn = new List<Vertex>();
        static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
        static Matrix4x4 matrix = Matrix4x4.identity;
        static int mode;
        static UnityEngine.Color color = UnityEngine.Color.white;

        public static void PushMatrix() => stack.Push(matrix);
        public static void PopMatrix() => matrix = stack.Count > 0 ? stack.Pop() : Matrix4x4.identity;
        public static void LoadPixelMatrix() => matrix = Matrix4x4.identity;
        public static void MultMatrix(Matrix4x4 m) => matrix = matrix * m;
        public static void Begin(int m) => mode = m;
        public static void End() { }
        public static void Color(UnityEngine.Color c) => color = c;
        public static void Vertex3(float x, float y, float z) =>
            drawn.Add(new Vertex { mode = mode, color = color, position = matrix.MultiplyPoint3x4(new Vector3(x, y, z)) });
    }
}
