// Stand-in for Unity's renderer, audio and scene components: cameras draw nothing, textures are blank, audio logs.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        /// <summary>
        /// This version only checks that a render texture is active and copies no pixels, while
        /// Unity's ReadPixels copies the area into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            if (RenderTexture.active == null) throw new ArgumentException("ReadPixels: no active render texture");
        }

        /// <summary>
        /// Does nothing here, while Unity's Apply uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A valid PNG of the texture's size; every pixel is blank (transparent black), as the renderer draws nothing.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            writeInt(header, 0, width);
            writeInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            chunk(png, "IHDR", header);
            chunk(png, "IDAT", raw.ToArray());
            chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void writeInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void chunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            writeInt(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            writeInt(b, 8 + data.Length, (int)~crc);
            s.Write(b, 0, b.Length);
        }

        /// <summary>Reads the size from a PNG's header; other data gives Unity's 8x8 error texture.</summary>
        internal static Texture2D fromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return new Texture2D(8, 8);
            int read(int at) { return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3]; }
            return new Texture2D(read(16), read(20));
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int antiAliasing = 1;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        public static Camera main { get { return Host.findMainCamera(); } }

        /// <summary>
        /// Draws nothing here, while Unity's Camera.Render renders the camera's view into its
        /// target.
        /// </summary>
        public void Render() { }

        /// <summary>A perspective camera's viewport-to-world math; z is the distance from the camera, rotation about Y only.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float height = 2f * p.z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float width = height * Screen.width / Screen.height;
            float x = (p.x - 0.5f) * width, y = (p.y - 0.5f) * height;
            double a = transform.eulerAngles.y * Math.PI / 180.0;
            Vector3 local = new Vector3((float)(x * Math.Cos(a) + p.z * Math.Sin(a)), y, (float)(-x * Math.Sin(a) + p.z * Math.Cos(a)));
            return transform.position + local;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        /// <summary>
        /// Reads and replaces the shared first entry of materials, while Unity's Renderer.material
        /// gives this renderer its own copy of the material.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials[0] = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { }

    public class TextMesh : Component
    {
        public string text;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        /// <summary>
        /// Only logs the clip's name, while Unity plays the clip through the audio system.
        /// </summary>
        public void Play() { Host.log("[Audio] play " + (clip != null ? clip.name : "(no clip)")); }
    }

    public sealed class WWWForm
    {
        internal readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> fields = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
        public void AddField(string name, string value) { fields.Add(new System.Collections.Generic.KeyValuePair<string, string>(name, value ?? string.Empty)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
    }

    /// <summary>No sockets: file:// reads the disk, other hosts go to the in-process server registered for them.</summary>
    public class WWW : IDisposable
    {
        public readonly string url;
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        /// <summary>
        /// The constructor below finishes the whole request before returning, so this is always
        /// true, while Unity's WWW downloads asynchronously.
        /// </summary>
        public bool isDone { get { return true; } }
        public string text { get { return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.fromBytes(bytes); } }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://")) bytes = File.ReadAllBytes(url.Substring(7));
                else
                {
                    Host.Response response = Host.request(url, form);
                    if (response == null) error = "Could not resolve host: " + new Uri(url).Host;
                    else if (response.status != 200) error = response.status + " " + (response.status == 404 ? "Not Found" : "Error");
                    else bytes = response.body;
                }
            }
            catch (Exception e) { error = e.Message; }
        }

        public void Dispose() { bytes = null; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
