/*
 * Loads raw resource bytes by name through one globally set provider and decodes text files from
 * them. LoadData hands the name to the provider's LoadDataImplementation. The zip provider
 * searches archive entries, the game provider maps names through the engine manifest to files read
 * with FileIOManager, and the editor provider reads through a URL prefix over HTTP or from local
 * files. All three unwrap AssetPack containers when the bytes open as one, and otherwise return
 * the bytes as read. The game and editor providers also keep each loaded pack's header by name,
 * which is what their GetMeta reads.
 */
namespace QuavoTo
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;

/// <summary>
/// リソースを取得する機能を提供する基底クラスです。
/// </summary>
public class ResourcesProvider
{
    /// <summary>
    /// ResourcesProviderを取得・設定します。
    /// </summary>
    public static ResourcesProvider provider { get; set; }

    /// <summary>
    /// リソースから生のバイト配列を取得します。継承クラスではこの機能を実装します。
    /// </summary>
    /// <param name="name">リソース名。</param>
    /// <returns>バイト配列。</returns>
    protected virtual byte[] LoadDataImplementation(string name)
    {
        // The base provider has no storage, so every load through it returns null.
        return null;
    }

    /// <summary>
    /// リソースから生のバイト配列を取得します。
    /// </summary>
    /// <param name="name">リソース名。</param>
    /// <returns>バイト配列。</returns>
    public static byte[] LoadData(string name)
    {
        // With no provider set or an empty name, this returns null without calling any
        // implementation.
        if (provider == null || string.IsNullOrEmpty(name)) return null;

        return provider.LoadDataImplementation(name);
    }

    /// <summary>
    /// リソースからテキストファイルを取得します。
    /// </summary>
    /// <param name="name">リソース名。</param>
    /// <returns>テキスト。</returns>
    public static string LoadText(string name)
    {
		byte[] bytes = LoadData(name);
		if (bytes == null)
			return null;
		// Empty data decodes to an empty string.
		if (bytes.Length == 0)
			return System.Text.Encoding.UTF8.GetString(bytes);
		// A leading byte-order mark selects the encoding and is stripped. Data that starts with
		// one of these bytes but has no full mark falls through to plain UTF-8 with nothing
		// removed.
		if (bytes[0] == 0xef || bytes[0] == 0xfe || bytes[0] == 0xff)
		{
			int skip = 0;
			Encoding enc = null;
			if (bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
			{
				enc = Encoding.UTF8;
				skip = 3;
			}
			else if (bytes[0] == 0xfe && bytes[1] == 0xff)
			{
				enc = Encoding.BigEndianUnicode;
				skip = 2;
			}
			else if (bytes[0] == 0xff && bytes[1] == 0xfe)
			{
				enc = Encoding.Unicode;
				skip = 2;
			}
			if (enc != null)
			{
				// The copy leaves out the mark so it does not appear as a leading character in the
				// text.
				byte[] target = new byte[bytes.Length - skip];
				Buffer.BlockCopy(bytes, skip, target, 0, target.Length);
				return enc.GetString(target);
			}
		}
		// Anything without a recognised mark is decoded as UTF-8.
		return System.Text.Encoding.UTF8.GetString(bytes);
    }
}


/// <summary>
/// ZIP圧縮リソースからデータを取得するResourceProviderです。
/// </summary>
class ZipResProvider : ResourcesProvider
{
    //------------------------------------------------------------------------

    // ZIPファイル
    private Ionic.Zip.ZipFile m_zip;


    //------------------------------------------------------------------------
    // ResourcesProvider

    // リソースから生のバイト配列を取得します。
    protected override byte[] LoadDataImplementation(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;

        if (m_zip != null)
        {
            foreach (var entry in m_zip)
            {
                // Entry names match ignoring case, and the first match wins.
                if (entry.FileName.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // バッファ
                    var b = new byte[entry.UncompressedSize];

                    // ストリーム
                    var stream = new MemoryStream(b);

                    // 展開
                    entry.Extract(stream);


                    // AssetPack
                    var assetPack = new AssetPack();

                    // Entries that are not an AssetPack are returned as extracted. Packs return
                    // their payload, and their header is not kept here, so this provider offers no
                    // metadata.
                    if (!assetPack.Open(b))
                    {
                        return b;
                    }
                    return assetPack.ReadData();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// False when the file given to the path constructor could not be read as a zip.
    /// </summary>
    public bool IsValid()
    {
        return m_zip != null;
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ZipResProvider(string path)
    {
        // zipのオープンオプション
        var opt = new Ionic.Zip.ReadOptions()
        {
            Encoding = Encoding.UTF8
        };

        try
        {
            // Read failures are swallowed, leaving m_zip null so every lookup returns null.
            m_zip = Ionic.Zip.ZipFile.Read(path, opt);
        }
        catch (Exception)
        {
            // 読めないパックはIsValid()がfalse
        }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ZipResProvider(Stream data)
    {
        // zipのオープンオプション
        var opt = new Ionic.Zip.ReadOptions()
        {
            Encoding = Encoding.UTF8
        };

        // Unlike the path constructor, read errors here reach the caller.
        m_zip = Ionic.Zip.ZipFile.Read(data, opt);
    }
}


/// <summary>
/// パック化されたアセットファイルからデータを取得する機能を提供するResourcesProviderです。
/// </summary>
class GameResProvider : ResourcesProvider, ResourceMeta.Provider
{
    // パック化されたアセットファイルからデータを作成します。
    protected override byte[] LoadDataImplementation(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;

        string path;

        // With a loaded manifest, listed names map to a hash-based path; unlisted names, and the
        // case with no manifest, use the name itself as the path.
        if (GameManager.Instance.Engine != null && GameManager.Instance.Engine.Manifest != null)
        {
            var asset = GameManager.Instance.Engine.Manifest.GetAsset(name);
            if (asset != null)
            {
                path = GameManager.ToDramaAssetPath(asset.Hash);
                if (string.IsNullOrEmpty(path)) return null;
                // A missing packed file ends the load before any debug override is checked.
                if (!FileIOManager.Instance.Exists(path)) return null;

                if (DebugManager.Instance.IsOverridable(GameManager.Instance.LoadedDramaData.PackageName, asset.Path))
                {
                    // The debug override swaps the file path; the new path's existence is checked
                    // below like any other.
                    path = DebugManager.Instance.getOverridablePath(GameManager.Instance.LoadedDramaData.PackageName, asset.Path);
                }
            }
            else
            {
                path = name;
            }
        }
        else
        {
            path = name;
        }

        if (!FileIOManager.Instance.Exists(path)) return null;

        var data = FileIOManager.Instance.FileReadAllBytes(path);
        if (data == null) return null;
        var assetPack = new AssetPack();
        // Raw files are returned unchanged and record no header.
        if (!assetPack.Open(data))
        {
            return data;
        }
        // The header is kept under the requested name so GetMeta can answer after a load. GetMeta
        // returns null for names not yet loaded through this instance. ResourceMeta only sees
        // these headers if this same instance is also passed to ResourceMeta.SetProvider.
        m_headers[name] = assetPack.ReadHeader();
        return assetPack.ReadData();
    }

    // ヘッダー情報を格納するディクショナリ。
    private Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();

    public ResourceMeta GetMeta(string name)
    {
        AssetPack.Header header;
        if (m_headers.TryGetValue(name, out header) && header?.meta != null)
        {
            return new ResourceMeta(header.meta);
        }
        return null;
    }
}


/// <summary>
/// アセット開発環境上で起動する開発環境ツール専用のリソースプロバイダーです。
/// パックアセットファイルから実際のリソースを抜き出す機能や、ファイルから直接リソースを取得する機能を提供しています。
/// </summary>
public class EditorResProvider : ResourcesProvider, ResourceMeta.Provider
{
    // アセットダウンロードサーバーのURLパス。
    public static string m_urlPrefix;

    // URLからバイトデータを取得する関数。
    public static byte[] LoadAssetFromURL(string url)
    {
        AssetPack.Header header;
        return LoadAssetFromURL(url, out header);
    }

    // URLからバイトデータを取得する関数。ヘッダー情報を返します。
    public static byte[] LoadAssetFromURL(string url, out AssetPack.Header header)
    {
        // Every load is relative to m_urlPrefix. A result starting with "http" is fetched over the
        // network; anything else is read as a local file.
        url = m_urlPrefix + url;

        MemoryStream stream = null;

        if (url.StartsWith("http"))
        {
            // URLの場合

            var www = new WWW(url);
            // Blocks the calling thread until the download finishes.
            do { } while (!www.isDone);

            // A failed download is retried once, with the extension changed to .gadp.
            if (!string.IsNullOrEmpty(www.error) && FixAssetExtension(ref url))
            {
                www = new WWW(url);
                do { } while (!www.isDone);
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("LoadAssetFromURL error: " + www.error);
                header = null;
                return null;
            }

            stream = new MemoryStream(www.bytes);
        }
        else
        {
            // ローカルファイル

            url = Path.GetFullPath(url);

            if (!FileIOManager.Instance.Exists(url))
            {
                // A missing local file is also tried once with the .gadp extension.
                FixAssetExtension(ref url);

                if (!FileIOManager.Instance.Exists(url))
                {
                    header = null;
                    return null;
                }
            }

            stream = new MemoryStream(FileIOManager.Instance.FileReadAllBytes(url));
        }

        var assetPack = new AssetPack();
        // Non-pack data comes back whole with an empty header; pack data returns its payload and
        // its header.
        if (!assetPack.Open(new BinaryReader(stream)))
        {
            header = new AssetPack.Header();
            return stream.ToArray();
        }
        header = assetPack.ReadHeader();

        var data = assetPack.ReadData();
        assetPack.Close();
        return data;
    }

    // アセットダウンロードサーバーのURLパスを取得します。
    public static string GetURLPrefix()
    {
        return m_urlPrefix;
    }

    /// <summary>
    /// Returns false and leaves str as is when there is no extension or it is already .gadp in any
    /// case. Otherwise it replaces the extension, so bg/a.png becomes bg/a.gadp.
    /// </summary>
    private static bool FixAssetExtension(ref string str)
    {
        var extension = Path.GetExtension(str).ToLower();
        if (string.IsNullOrEmpty(extension) || extension == ".gadp")
        {
            return false;
        }
        else
        {
            str = Path.ChangeExtension(str, ".gadp");
            return true;
        }
    }

    //-----

    protected override byte[] LoadDataImplementation(string name)
    {
        AssetPack.Header header;
        var data = LoadAssetFromURL(name, out header);

        // Failed loads store a null header, which GetMeta treats as no metadata.
        m_headers[name] = header;

        return data;
    }

    protected Dictionary<string, AssetPack.Header> m_headers = new Dictionary<string, AssetPack.Header>();

    public ResourceMeta GetMeta(string name)
    {
        AssetPack.Header header;
        if (m_headers.TryGetValue(name, out header) && header?.meta != null)
        {
            return new ResourceMeta(header.meta);
        }
        return null;
    }
}

}
