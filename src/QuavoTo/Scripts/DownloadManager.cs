/*
 * Downloads textures and asset files through WWW2. A texture is served from a per-URL cache file
 * while it is under 300 hours old; otherwise a coroutine fetches it, compares an optional
 * server-supplied hash, writes the cache file and loads the texture back through a static
 * SharedTextures pool. Assets always come from the network, may be AES-encrypted before being
 * written, and report through callbacks or a Task. A separate queue keyed by WWW2.Key is drained
 * by a single per-frame coroutine that starts a bounded number of transfers, and
 * DestroyAllDownload raises an abort flag to stop it before disposing everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace QuavoTo {
	public class DownloadManager : SingletonMonoBehaviour<DownloadManager> {
    /// <summary>
    /// Cache lifetime in hours for IsCached: a file last written 301 hours ago counts as missing.
    /// </summary>
    static int CACHED_HOUR = 300;
    const string IMAGE_CACHE_DIRECTORY = "cache";
    /// <summary>
    /// These static flags are shared across instances: the first stops a second queue-check
    /// coroutine from starting, and the second pauses new enqueues and ends the check loop while
    /// DestroyAllDownload runs.
    /// </summary>
    static bool isQueueCheckRunning = false;
    static bool isAbortDownload = false;
    public bool compress = true;
    private int MaxParallelDownloads = 5;
    private int MaxLocalFileDownloads = 3;

    // unityのwww文をprive無しで置き換え
    public Dictionary<string, WWW2> DownloadQueue = new Dictionary<string, WWW2>();

    public List<string> CurrentDownloads = new List<string>();
    public List<string> CurrentQueue = new List<string>();

    // Initliaze
    static SharedTextures m_textures;
    const int TEX_CACHE_COUNT = 8;
    const int MEM_LIMIT_COUNT = 16*1024*1024/16; // 16MB

    public void Awake() {
      if (this != Instance) {
        Destroy(this);
        return;
      }
      if (m_textures == null) {
        m_textures = new SharedTextures();
        m_textures.LimitCount = TEX_CACHE_COUNT;
        m_textures.MemLimitCount = MEM_LIMIT_COUNT;
      }
    }

    public void _DownloadQueueCheck() {
      // ToList copies the finished entries first because removing keys from the dictionary while
      // enumerating it would throw.
      DownloadQueue
        .Where(D => D.Value.isDone)
        .ToList()
        .ForEach(D  => {
          DownloadQueue.Remove(D.Key);
          CurrentDownloads.Remove(D.Value.UniqueName);
          CurrentQueue.Remove(D.Value.UniqueName);
        });

      // ネットワークからの取得
      DownloadQueue
        .Where(D => !D.Value.IsLocalFile)
        .Take(MaxParallelDownloads)
        .Where(D => !D.Value.Started)
        .ForEach(D => {
          D.Value.Start();
          CurrentDownloads.Add(D.Value.UniqueName);
        });

      // ファイルから取得
      DownloadQueue
        .Where(D => D.Value.IsLocalFile)
        .Take(MaxLocalFileDownloads)
        .Where(D => !D.Value.Started)
        .ForEach(D => {
          D.Value.Start();
          CurrentDownloads.Add(D.Value.UniqueName);
        });
    }

    IEnumerator DownloadQueueCheck() {
      isQueueCheckRunning = true;
      // Exits when the queue empties or an abort is requested; resetting the flag lets the next
      // enqueue start a fresh loop.
      while (DownloadQueue.Count > 0 && isAbortDownload == false)
      {
        _DownloadQueueCheck();
        yield return null;
      }
      isQueueCheckRunning = false;

      yield break;
    }

    public void AddDownloadQueue(WWW2 www)
    {
      StartCoroutine(_AddDownloadQueue(www));
    }

    IEnumerator _AddDownloadQueue(WWW2 www)
    {
      // Holds new entries back until an abort in progress has cleared the queue. A key already
      // present makes Dictionary.Add throw, which ends this coroutine before the name lists are
      // touched.
      while (isAbortDownload == true)
      {
        yield return null;
      }
      DownloadQueue.Add(www.Key, www);
      CurrentQueue.Add(www.UniqueName);
      if (isQueueCheckRunning == false) {
        StartCoroutine(DownloadQueueCheck());
      }
    }

    public void DestroyAllDownload()
    {
      if (isQueueCheckRunning)
      {
        StartCoroutine(_DestroyAllDownload());
      }
    }

    IEnumerator _DestroyAllDownload()
    {
      DownloadManager.isAbortDownload = true;
      // Waits for DownloadQueueCheck to see the abort flag and exit, so the loop cannot start an
      // entry while it is being disposed.
      while (DownloadManager.isQueueCheckRunning == true)
      {
        yield return null;
      }
      DownloadQueue.ForEach(D => { D.Value.Dispose(); });
      DownloadQueue.Clear();
      CurrentDownloads.Clear();
      CurrentQueue.Clear();

      isQueueCheckRunning = false;
      isAbortDownload = false;
    }

    // Editor用 
    public void Start() {}

    // キャッシュ存在判定, 現状は300時間
    private static string GetCachePath(string url) {
      return FileUtil.CombinePath(QuavoTo.FileIOManager.TemporaryCachePath, IMAGE_CACHE_DIRECTORY, FileUtil.GetHashString(url));
    }

    public static bool IsCached(string url) {
      var cache_file_path = GetCachePath(url);
      bool isCached = false;
      isCached = File.Exists(cache_file_path);
      if(isCached) {
        // キャッシュの有効判定
        DateTime lastwriteTimeUtc = File.GetLastWriteTimeUtc(cache_file_path);
        if(DateTime.UtcNow.Subtract(lastwriteTimeUtc).TotalHours > CACHED_HOUR) { //キャッシュが無効であるなら
          isCached = false;
        }
      }
      return isCached;
    }

    // キャッシュからの取得, 存在を確認していない場合はネットから取る
    public static WWW2 getCachedWWW(string url, byte[] postData = null, Dictionary<string, string> headers = null) {
        string cache_file_path = GetCachePath(url);
        if(IsCached(url)) {
          return new WWW2("file://" + cache_file_path);
        } else {
          return new WWW2(url, postData, headers);
        }
    }

    private static void CacheIfNotCached(WWW2 www, string url) {
      var cache_file_path = GetCachePath(url);
      bool isCached = IsCached(url);

      // On success the bytes are written only when no valid cache exists, which also replaces an
      // expired file; on error an existing valid file is deleted.
      if (String.IsNullOrEmpty(www.W3.error)) {
        if(isCached == false) { //キャッシュが存在しないなら
          FileIOManager.Instance.Write(cache_file_path, www.W3.bytes);
        }
      } else {
        if(isCached) { //キャッシュが存在するけどダウンロードに失敗してるなら
          File.Delete(cache_file_path);
        }
      }
    }

    // ネットから or キャッシュから
    public void DownloadTexture(string url, Dictionary<string, object> param, Action<Texture2D> cb = null, Action<float> progressCB = null, Action cbFailed = null) {
      // A cache hit loads synchronously from the pool and calls cb within this call; when cb is
      // null nothing is loaded.
      if (IsCached(url)) {
        if (cb != null) {
          var cache_file_path = GetCachePath(url);
          var tex = m_textures.Load(cache_file_path);
          cb(tex);
        }
      } else {
        StartCoroutine(_DownloadTexture(url, param, cb, progressCB, cbFailed));
      }
    }

    IEnumerator _DownloadTexture(string url, Dictionary<string, object> param, Action<Texture2D> cb = null, Action<float> progressCB = null, Action cbFailed = null) {

      String s3_encryption_key;
      int retry;

      // A wrongly typed value, such as a non-int retry, or a null param throws here and is
      // reported through cbFailed.
      try {
        s3_encryption_key = param.ContainsKey("s3_encryption_key") ? (String)param["s3_encryption_key"] : "";
        var encryption_key = param.ContainsKey("encryption_key") ? (String)param["encryption_key"] : "";
        retry = param.ContainsKey("retry") ? (int)param["retry"] : 0;
      } catch (Exception) {
        if (cbFailed != null) cbFailed();
        yield break;
      }

      Dictionary<string, string> headers = new Dictionary<string, string>();
      // Adds the S3 customer-key headers: the key is Base64 of its UTF-8 bytes, and the digest
      // header is Base64 of FileUtil.GetHash of the key.
      if(!string.IsNullOrEmpty(s3_encryption_key)) {
        headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");
        var key = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(s3_encryption_key));
        headers.Add("x-amz-server-side-encryption-customer-key", key);
        var key_md5 = System.Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
        headers.Add("x-amz-server-side-encryption-customer-key-MD5", key_md5);
      }

      using (WWW2 www = getCachedWWW(url, null, headers)) {
        while(!www.isDone) {
          if (progressCB != null) progressCB(www.W3.progress);
          yield return null;
        }
        if (www == null || www.W3 == null) {
          yield break;
        }

        bool isFailed = false;
        // Only network responses are checked: an x-amz-meta-customhash header that differs from
        // FileUtil.CalcMd5 of the body counts as a failure even without an error.
        if(!www.IsLocalFile && www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash") && !www.W3.responseHeaders["x-amz-meta-customhash"].Equals(FileUtil.CalcMd5(www.W3.bytes))) {
          isFailed = true;
        }

        if(!String.IsNullOrEmpty(www.W3.error) || isFailed) {
          // Retries write the decremented count back into the caller's param and go through
          // DownloadTexture again, so a cache file written in the meantime is used; retry 2 allows
          // three attempts in all.
          if (retry > 0) {
            param["retry"] = --retry;
            DownloadTexture(url, param, cb, progressCB, cbFailed);
          } else {
            if ( cbFailed != null) { cbFailed(); }
          }
        } else { // 成功
          // The texture handed to cb is loaded from the cache file path rather than straight from
          // the response bytes.
          CacheIfNotCached(www, url);
            var cache_file_path = GetCachePath(url);
            var mem = m_textures.Load(cache_file_path);

          if (cb != null) { cb(mem); }
        }
      }
    }

    // ファイルダウンロード
    public void DownloadAsset(string url, string path, Dictionary<string, object> param, Action cbSuccess = null, Action cbFailed = null, Action<float> cbProgress = null) {
      StartCoroutine(_DownloadAsset(url, path, param, cbSuccess, cbFailed, cbProgress));
    }

    /// <summary>
    /// Resolves true only if the success callback fired; because retries pass the same callbacks
    /// on, the result reflects the last attempt.
    /// </summary>
    public async Task<bool> DownloadAssetAsync(string url, string path, Dictionary<string, object> param, Action<float> cbProgress = null) {
      var success = false;
      var ended = false;
      StartCoroutine(_DownloadAsset(url, path, param, () => {
        ended = true;
        success = true;
      }, () => ended = true, cbProgress));
      await new WaitUntil(() => ended);
      return success;
    }

    IEnumerator _DownloadAsset(String url, String path, Dictionary<string, object> param, Action cbSuccess = null, Action cbFailed = null, Action<float> cbProgress = null) {

      String s3_encryption_key;
      String encryption_key;
      int retry;

      try {
        s3_encryption_key = param.ContainsKey("s3_encryption_key") ? (String)param["s3_encryption_key"] : "";
        encryption_key = param.ContainsKey("encryption_key") ? (String)param["encryption_key"] : "";
        retry = param.ContainsKey("retry") ? (int)param["retry"] : 0;
      } catch (Exception) {
        if (cbFailed != null) cbFailed();
        yield break;
      }

      var check_time = Time.realtimeSinceStartup;

      // AWS S3 encryption header
      Dictionary<string, string> headers = new Dictionary<string, string>();
      if(!string.IsNullOrEmpty(s3_encryption_key)) {
        headers.Add("x-amz-server-side-encryption-customer-algorithm", "AES256");
        var key = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(s3_encryption_key));
        headers.Add("x-amz-server-side-encryption-customer-key", key);
        var key_md5 = System.Convert.ToBase64String(FileUtil.GetHash(s3_encryption_key));
        headers.Add("x-amz-server-side-encryption-customer-key-MD5", key_md5);
      }

      using (WWW2 www = new WWW2(url, null, headers)) {
        while(!www.isDone) {
          if (cbProgress != null) cbProgress(www.W3.progress);
          yield return null;
        }

        if (www == null) {
          yield break;
        }
        check_time = Time.realtimeSinceStartup - check_time;

        bool isSuccess = false;

       if (String.IsNullOrEmpty(www.W3.error)) {

          bool isFailed = false;
          if(www.W3.responseHeaders.ContainsKey("x-amz-meta-customhash") && !www.W3.responseHeaders["x-amz-meta-customhash"].Equals(FileUtil.CalcMd5(www.W3.bytes))) {
            isFailed = true;
          }

          if(isFailed == false) {

            var binary = www.W3.bytes;
            // With an encryption_key the bytes are encrypted with Crypt.MasterKey before writing,
            // so the file on disk holds the encrypted form.
            if(!string.IsNullOrEmpty(encryption_key)) {
              binary = Crypt.EncryptAES(binary, Crypt.MasterKey, encryption_key, Crypt.CRYPT_TYPE.AES_256);
            }
            if (FileIOManager.Instance.Write(path, binary)) {
              isSuccess = true;
            }
          }
        }

        // Success needs no error, a matching hash and a successful Write; any other outcome uses
        // up one retry, e.g. retry 1 gives two attempts before cbFailed.
        if (isSuccess) {
          if (cbSuccess != null) { cbSuccess(); }
        } else if (retry > 0) {
          param["retry"] = --retry;
          DownloadAsset(url, path, param, cbSuccess, cbFailed, cbProgress);
        } else {
          if (cbFailed != null) { cbFailed(); }
        }
      }
    }

    public void ClearCachedPool() {
      // The pool is static, so this empties it for every user of DownloadManager.
      m_textures.Clear();
    }
  }
}
