// Stand-in for the AssetBundleManager of Unity's asset bundle tools. Not the engine's bundle
// format: here a bundle is a zip of PNG files fetched with WWW from the source URL + bundle name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : IEnumerator
    {
        private readonly string bundleName;
        private readonly string assetName;

        internal AssetBundleLoadAssetOperation(string bundleName, string assetName)
        {
            this.bundleName = bundleName;
            this.assetName = assetName;
        }

        public object Current { get { return null; } }
        public void Reset() { }

        /// <summary>Runs while the bundle downloads.</summary>
        public bool MoveNext() { return !AssetBundleManager.Loaded(bundleName); }

        private IEnumerable<KeyValuePair<string, byte[]>> Pngs()
        {
            AssetBundleManager.bundles.TryGetValue(bundleName, out var files);
            return (files ?? new Dictionary<string, byte[]>()).Where(f => f.Key.EndsWith(".png"));
        }

        private static Texture2D Texture(KeyValuePair<string, byte[]> file)
        {
            return Texture2D.FromPng(Path.GetFileNameWithoutExtension(file.Key), file.Value);
        }

        /// <summary>The texture of asset.png; null when the bundle has none.</summary>
        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return Pngs().Where(f => Path.GetFileName(f.Key) == assetName + ".png").Select(f => Texture(f) as T).FirstOrDefault();
        }

        /// <summary>The sprites of the PNGs whose names start with the asset name.</summary>
        public T[] GetAssetAll<T>() where T : UnityEngine.Object
        {
            return Pngs().Where(f => Path.GetFileName(f.Key).StartsWith(assetName)).OrderBy(f => f.Key, StringComparer.Ordinal)
                .Select(f => Sprite.Whole(Texture(f)) as T).ToArray();
        }
    }

    public static class AssetBundleManager
    {
        private static string baseURL;
        /// <summary>The bundle downloads in flight, by bundle name.</summary>
        public static Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
        internal static readonly Dictionary<string, Dictionary<string, byte[]>> bundles = new Dictionary<string, Dictionary<string, byte[]>>();

        public static void SetSourceAssetBundleURL(string url)
        {
            baseURL = url;
            bundles.Clear();
        }

        /// <summary>Bundles here carry no manifest, so there is nothing to load first.</summary>
        public static IEnumerator Initialize() { return null; }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            if (!bundles.ContainsKey(assetBundleName) && !m_DownloadingWWWs.ContainsKey(assetBundleName)) {
                m_DownloadingWWWs[assetBundleName] = new WWW(baseURL + assetBundleName);
            }
            return new AssetBundleLoadAssetOperation(assetBundleName, assetName);
        }

        public static AssetBundleLoadAssetOperation LoadAssetAllAsync(string assetBundleName, string assetName, Type type)
        {
            return LoadAssetAsync(assetBundleName, assetName, type);
        }

        /// <summary>True once the bundle is in (or failed); unpacks it when its download ends.</summary>
        internal static bool Loaded(string bundleName)
        {
            if (!m_DownloadingWWWs.TryGetValue(bundleName, out WWW www)) {
                return true;
            }
            if (!www.isDone) {
                return false;
            }
            m_DownloadingWWWs.Remove(bundleName);
            try {
                if (www.error != null) {
                    throw new IOException(www.error);
                }
                using (var zip = new ZipArchive(new MemoryStream(www.bytes))) {
                    bundles[bundleName] = zip.Entries.ToDictionary(e => e.FullName, e => {
                        using (var s = new MemoryStream()) {
                            e.Open().CopyTo(s);
                            return s.ToArray();
                        }
                    });
                }
            } catch (Exception e) {
                Debug.LogError("AssetBundle " + bundleName + ": " + e.Message);
            }
            return true;
        }
    }
}
