/*
 * Loads sprites on request from local files, Resources, asset bundles or the app server. Callers
 * queue a request with GetSprite, and Update dequeues the requests present at the start of the
 * frame and hands each to a loader by type: synchronous for local files and Resources, coroutines
 * for asset bundles and web downloads. Each loader calls the request's callback with the sprite
 * array only on success and logs an error otherwise. Start keeps one persistent instance, sets
 * rootPath and initialises AssetBundleManager against Server.APP_ROOT; Update also sums that
 * manager's active downloads into a progress value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AssetBundles;
using SylaRiaFramework;

public class DownloadManager : MonoBehaviour {
    public enum DOWNLOAD_TYPE {
        LOCAL,
        RESOURCE,
        RESOURCE_MULTI,
        ASSETBUNDLE,
        ASSETBUNDLE_MULTI,
        WWW
    }
    /// <summary>
    /// One queued request; assetBundleName is used only by the asset bundle types.
    /// </summary>
    public class DownloadQueue {
        public DOWNLOAD_TYPE type;
        public string assetBundleName;
        public string assetName;
        public Action<Sprite[]> callback;
    }

    public static DownloadManager instance = null;
    /// <summary>
    /// Set in Start to the persistent data folder plus "/"; LOCAL paths are relative to it.
    /// </summary>
    public static string rootPath = string.Empty;
    /// <summary>
    /// Pivot for every created sprite: the middle of the texture.
    /// </summary>
    public static Vector3 center = new Vector3(0.5f, 0.5f);
    private string objectName = "DownloadManager";
    private Queue<DownloadQueue> downloadQueue = new Queue<DownloadQueue>();
    /// <summary>
    /// progressAB is the sum of the active downloads' progress and totalAB their count, so
    /// progressAB / totalAB is the mean, e.g. 0.5 and 1.0 give 1.5 / 2. Both keep their last values
    /// once no download is active.
    /// </summary>
    public int totalAB;
    public float progressAB;

    /// <summary>
    /// For LOCAL, RESOURCE, RESOURCE_MULTI and WWW, which only need a path; assetBundleName stays
    /// null.
    /// </summary>
    public void GetSprite(DOWNLOAD_TYPE type, string filePath, Action<Sprite[]> callback)
    {
        DownloadQueue data = new DownloadQueue();
        data.type = type;
        data.callback = callback;
        data.assetName = filePath;
        downloadQueue.Enqueue(data);
    }
    /// <summary>
    /// For ASSETBUNDLE and ASSETBUNDLE_MULTI, which need both the bundle name and the asset name.
    /// </summary>
    public void GetSprite(DOWNLOAD_TYPE type, string assetBundleName, string assetName, Action<Sprite[]> callback)
    {
        DownloadQueue data = new DownloadQueue();
        data.type = type;
        data.callback = callback;
        data.assetName = assetName;
        data.assetBundleName = assetBundleName;
        downloadQueue.Enqueue(data);
    }

    IEnumerator Start()
    {
        // Only the first instance stays; rootPath and the bundle source URL are set once.
        if (instance != null) {
            Destroy(this.gameObject);
            yield break;
        }
        instance = this;
        this.gameObject.name = objectName;
        DontDestroyOnLoad(this.gameObject);

        rootPath = Application.persistentDataPath + "/";
        yield return StartCoroutine(Initialize());
    }
    IEnumerator Initialize()
    {
        // Bundles are fetched from the app root; the coroutine waits for AssetBundleManager's
        // initialisation request when one is returned.
        AssetBundleManager.SetSourceAssetBundleURL(Server.APP_ROOT + "/");
        var request = AssetBundleManager.Initialize();

        if (request != null)
            yield return StartCoroutine(request);
    }

    void Update()
    {
        if (AssetBundleManager.m_DownloadingWWWs.Values.Count > 0) {
            progressAB = 0;
            foreach (WWW download in AssetBundleManager.m_DownloadingWWWs.Values) {
                this.progressAB += download.progress;
            }
            totalAB = AssetBundleManager.m_DownloadingWWWs.Values.Count;
            Debug.Log(progressAB + "/" + totalAB);
        }

        // The count is taken first, so requests queued by callbacks during this loop wait for the
        // next frame.
        int count = downloadQueue.Count;
        for (int i = 0; i < count; i++) {
            Debug.Log("DownloadManager START");

            var n = downloadQueue.Dequeue();
            switch (n.type) {
                case DOWNLOAD_TYPE.LOCAL:
                    InstantiateSpriteLocal(n);
                    break;
                case DOWNLOAD_TYPE.RESOURCE:
                    InstantiateSprite(n);
                    break;
                case DOWNLOAD_TYPE.RESOURCE_MULTI:
                    InstantiateSpriteMulti(n);
                    break;
                case DOWNLOAD_TYPE.ASSETBUNDLE:
                    StartCoroutine(InstantiateSpriteAsync(n));
                    break;
                case DOWNLOAD_TYPE.ASSETBUNDLE_MULTI:
                    StartCoroutine(InstantiateSpriteMultiAsync(n));
                    break;
                case DOWNLOAD_TYPE.WWW:
                    StartCoroutine(InstantiateSpriteWWWAsync(n));
                    break;
            }
        }
    }

    private void InstantiateSpriteLocal(DownloadQueue dq)
    {
        string path = rootPath + dq.assetName;
        if (!System.IO.File.Exists(path)) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
            return;
        }

        // The 16x16 size is only a start; LoadImage resizes the texture to the decoded image.
        Texture2D tex = new Texture2D(16, 16, TextureFormat.ATC_RGBA8, false);
        tex.LoadImage(System.IO.File.ReadAllBytes(path));
        tex.filterMode = FilterMode.Trilinear;

        Sprite[] resSprite = new Sprite[1];
        // Pixels per unit is 1, so the sprite is as many world units wide as the image is pixels;
        // extrude 1 with a tight mesh.
        resSprite[0] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), center, 1, 1, SpriteMeshType.Tight);
        resSprite[0].name = dq.assetName;
        dq.callback(resSprite);
    }
    private void InstantiateSprite(DownloadQueue dq)
    {
        Debug.Log("InstantiateSprite");
        Sprite[] resSprite = new Sprite[1];
        resSprite[0] = Resources.Load<Sprite>(dq.assetName);
        if (resSprite[0] == null) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
        } else {
            dq.callback(resSprite);
        }
    }
    private void InstantiateSpriteMulti(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteMulti");
        Sprite[] resSprite = Resources.LoadAll<Sprite>(dq.assetName);
        // Resources.LoadAll returns an empty array when nothing matches, and that array is passed
        // to the callback as it is.
        if (resSprite == null) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
        } else {
            dq.callback(resSprite);
        }
    }
    private IEnumerator InstantiateSpriteAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteAsync");

        // A null operation means the bundle request could not be made; the callback is not called.
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(dq.assetBundleName, dq.assetName, typeof(Texture2D));
        if (request == null) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        yield return StartCoroutine(request);
        // The asset is loaded as a texture and wrapped in one sprite covering the whole image.
        Texture2D tex2D = request.GetAsset<Texture2D>();
        Sprite[] resSprite = new Sprite[1];
        if (tex2D == null) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        resSprite[0] = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), center, 1, 1, SpriteMeshType.Tight);
        resSprite[0].name = dq.assetName;
        dq.callback(resSprite);
    }
    private IEnumerator InstantiateSpriteMultiAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteMultiAsync");
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAllAsync(dq.assetBundleName, dq.assetName, typeof(Sprite));
        if (request == null) {
            Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        yield return StartCoroutine(request);
        Debug.Log("DownloadManager GetAssetAll");
        // Every sprite in the named asset is returned, in the order the operation gives them.
        UnityEngine.Object[] o = request.GetAssetAll<Sprite>();

        Debug.Log("DownloadManager O Length"+ o.Length);

        Sprite[] resSprite = new Sprite[o.Length];
        for (int i = 0; i < o.Length; i++) {
            resSprite[i] = (Sprite)o[i];
            Debug.Log("sprite"  + resSprite[i].name );
        }
        dq.callback(resSprite);
    }
    private IEnumerator InstantiateSpriteWWWAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteWWWAsync");
        // The URL is APP_ROOT plus "/" plus the asset path; the using block disposes the request
        // after the sprite is built or the error logged.
        using (WWW www = new WWW(Server.APP_ROOT + "/" + dq.assetName)) {
            yield return www;
            // A non-null error means the download failed; the callback is skipped.
            if (www.error != null) {
                Debug.LogError("Failed Load " + (dq.type) + ":" + dq.assetBundleName + "/" + dq.assetName);
            } else {
                Texture2D tex2D = www.texture;
                Sprite[] resSprite = new Sprite[1];
                resSprite[0] = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), center, 1, 1, SpriteMeshType.Tight);
                dq.callback(resSprite);
            }
        }
    }
}
