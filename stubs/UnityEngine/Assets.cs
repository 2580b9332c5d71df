// Stand-in for Unity's assets and downloads (Resources, Texture2D, Sprite, TextAsset, AudioClip,
// AudioSource, WWW). Not the engine: no pixels are decoded or drawn, only what the scripts read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { ATC_RGBA8 }
    public enum FilterMode { Trilinear }
    public enum SpriteMeshType { Tight }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode;

        /// <summary>
        /// Format and mipChain are ignored and no pixel storage is made in this stub; Unity's
        /// constructor creates a texture of that format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only a PNG header is read here, so a JPG, which Unity's LoadImage also decodes,
            // gives false, and no pixels are kept.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        /// <summary>A texture named name, sized from the PNG data.</summary>
        internal static Texture2D FromPng(string name, byte[] data)
        {
            Texture2D tex = new Texture2D(2, 2, TextureFormat.ATC_RGBA8, false) { name = name };
            tex.LoadImage(data);
            return tex;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// Pivot, pixelsPerUnit, extrude and meshType are ignored here; Unity builds the sprite's
        /// geometry from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }

        /// <summary>A sprite of the whole texture, pivot at the centre.</summary>
        internal static Sprite Whole(Texture2D texture)
        {
            return Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.Tight);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public void Play()
        {
            Debug.Log("AudioSource Play " + clip?.name);
        }
    }

    /// <summary>Loads from the Resources folder beside the built assemblies.</summary>
    public static class Resources
    {
        private static readonly Dictionary<Type, string[]> extensions = new Dictionary<Type, string[]> {
            { typeof(Sprite), new[] { ".png" } },
            { typeof(TextAsset), new[] { ".txt", ".csv" } },
            { typeof(AudioClip), new[] { ".wav" } },
        };
        private static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object
        {
            // A type with no entry in extensions throws KeyNotFoundException here, where Unity's
            // Resources.Load returns null.
            string file = extensions[typeof(T)].Select(ext => Path.Combine(Root, path + ext)).FirstOrDefault(File.Exists);
            return file == null ? null : (T)Make(typeof(T), file);
        }

        /// <summary>Every asset of the type in the folder at path, or the one asset at path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) {
                T one = Load<T>(path);
                return one == null ? new T[0] : new[] { one };
            }
            return Directory.GetFiles(dir).Where(f => extensions[typeof(T)].Contains(Path.GetExtension(f)))
                .OrderBy(f => f, StringComparer.Ordinal).Select(f => (T)Make(typeof(T), f)).ToArray();
        }

        internal static Object Make(Type type, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset)) {
                return new TextAsset { name = name, text = File.ReadAllText(file) };
            }
            if (type == typeof(AudioClip)) {
                return new AudioClip { name = name };
            }
            return Sprite.Whole(Texture2D.FromPng(name, File.ReadAllBytes(file)));
        }
    }

    /// <summary>
    /// A GET made at once: http(s) through HttpClient, file:// from disk.
    /// </summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public bool isDone { get; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        /// <summary>
        /// The request ends before the constructor returns, so isDone is always true; Unity's WWW
        /// starts the download and returns at once.
        /// </summary>
        public WWW(string url)
        {
            try {
                if (url.StartsWith("file://")) {
                    bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                } else {
                    using (HttpResponseMessage res = client.Send(new HttpRequestMessage(HttpMethod.Get, url))) {
                        bytes = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!res.IsSuccessStatusCode) {
                            error = (int)res.StatusCode + " " + res.ReasonPhrase;
                        }
                    }
                }
            } catch (Exception e) {
                error = e.Message;
            }
            isDone = true;
        }

        public Texture2D texture { get { return Texture2D.FromPng(null, bytes); } }

        public void Dispose() { }
    }
}
