// Stand-in for the Unity engine (UnityEngine): meshes, textures, shaders and materials as data,
// and the components that hold them. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// The arrays are copied in and out, so a copy made by Instantiate shares nothing that changes.
    /// </summary>
    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Color[] colorArray = new Color[0];
        List<Vector2> uvList = new List<Vector2>();
        List<int[]> subMeshes = new List<int[]>();

        public Vector3[] vertices
        {
            get
            {
                return (Vector3[])vertexArray.Clone();
            }
            set
            {
                vertexArray = (Vector3[])value.Clone();
            }
        }

        public int vertexCount
        {
            get
            {
                return vertexArray.Length;
            }
        }

        /// <summary>
        /// Empty when the mesh has none.
        /// </summary>
        public Color[] colors
        {
            get
            {
                return (Color[])colorArray.Clone();
            }
            set
            {
                colorArray = (Color[])value.Clone();
            }
        }

        /// <summary>
        /// Sets one submesh.
        /// </summary>
        public int[] triangles
        {
            set
            {
                subMeshes = new List<int[]> { (int[])value.Clone() };
            }
        }

        public int subMeshCount
        {
            get
            {
                return subMeshes.Count;
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])subMeshes[submesh].Clone();
        }

        /// <summary>
        /// Channel 0 only, the one the scripts use.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> uvs)
        {
            uvs.Clear();
            uvs.AddRange(uvList);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // The channel argument is ignored, so every channel reads and writes this one list.
            // Unity keeps a separate UV list for each channel.
            uvList = new List<Vector2>(uvs);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            set
            {
                sharedMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        public Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The shader that a .shader file in the program's folder declares under that name.
        /// </summary>
        public static Shader Find(string name)
        {
            foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                Match declared = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                if (declared.Success && declared.Groups[1].Value == name)
                    return new Shader(name);
            }
            return null;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException("shader");
        }

        public void SetTexture(string name, Texture2D value)
        {
            properties[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }
    }

    /// <summary>
    /// RGBA32 pixels, row by row from the bottom left.
    /// </summary>
    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;
        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int dy = 0; dy < blockHeight; dy++)
            {
                for (int dx = 0; dx < blockWidth; dx++)
                    block[dy * blockWidth + dx] = pixels[(y + dy) * width + x + dx];
            }
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int dy = 0; dy < blockHeight; dy++)
            {
                for (int dx = 0; dx < blockWidth; dx++)
                    pixels[(y + dy) * width + x + dx] = colors[dy * blockWidth + dx];
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>
        /// Texel centres sit at (i + 0.5) / size; the texture repeats.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            Func<int, int, Color> at = (px, py) => pixels[(py % height + height) % height * width + (px % width + width) % width];
            Func<Color, Color, float, Color> lerp = (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            return lerp(lerp(at(x, y), at(x + 1, y), tx), lerp(at(x, y + 1), at(x + 1, y + 1), tx), ty);
        }

        /// <summary>
        /// Does nothing here. In Unity, Apply uploads the pixel changes to the GPU. Here GetPixels
        /// and GetPixelBilinear read the array directly, so changes show without calling it.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Canvas : Behaviour
    {
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float farClipPlane;
        public bool orthographic;
        public float orthographicSize;
    }
}
