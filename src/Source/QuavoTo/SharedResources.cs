/*
 * Caches loaded resources by name with least-recently-used eviction. It also keeps weak
 * references, so an evicted object still in use elsewhere is handed back instead of being loaded
 * again. Load checks the strong cache, evicts until IsCacheFull reports room, then revives a live
 * weak entry or calls ResourceLoad, and registers the result in m_resources, m_lru and m_tracked.
 * Each subclass decides how bytes from ResourcesProvider become an Animation, AudioClip or
 * Texture2D, and when its cache is full; textures can also be limited by an estimated byte size. A
 * static weak list of instances lets ClearAll and ReloadResourceAll reach every live cache of the
 * same type.
 */
namespace QuavoTo
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;

/// <summary>
/// スクリプト、テクスチャ、BGMなど全てのリソースの管理を行う、リソースマネージャーの基底クラスです。
/// </summary>
/// <typeparam name="T">管理するリソースクラス。</typeparam>
public abstract class SharedResources<T>
{
    // キャッシュが一杯かどうかを返します。
    protected abstract bool IsCacheFull();

    // ファイル名からリソースをロードします。
    protected abstract bool ResourceLoad(string name, ref T res);

    /// <summary>
    /// ファイル名からリソースを読み込みして返します。
    /// 読み込まれたリソースはLRUキャッシュされます。
    /// </summary>
    /// <param name="name">リソース名</param>
    /// <returns>読み込んだリソース</returns>
    public T Load(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return default(T);
        }

        T res;
        // A cache hit moves the name to the back of m_lru, the most recently used end.
        if (m_resources.TryGetValue(name, out res))
        {
            m_lru.Remove(name);
            m_lru.AddLast(name);
            return res;
        }

        // 登録
        UnloadLeastUsed();

        // Set only when a still-tracked object is found; it decides below whether a new weak entry
        // is needed.
        WeakReference w = null;

        // 消えたリストを削除する
        foreach (var delKey in m_tracked.Where(d => !d.Value.IsAlive || ((T)d.Value.Target).Equals(null)).ToList())
        {
            // Drops weak entries whose object was collected, or whose Unity object was destroyed
            // and so compares equal to null.
            m_tracked.Remove(delKey.Key);
        }
        // An evicted object that is still alive is reused as is, without calling ResourceLoad.
        if (m_tracked.TryGetValue(name, out w))
        {
            res = (T)w.Target;
        }
        else if (!ResourceLoad(name, ref res))
        {
            // A failed load returns default and leaves nothing in the cache or the tracking table.
            return default(T);
        }

        if (w == null)
        {
            // Weak tracking is added only for freshly loaded objects; a revived object keeps its
            // existing entry.
            m_tracked.Add(name, new WeakReference(res));
        }

        // 登録する
        m_resources.Add(name, res);
        // New names go to the back. Because eviction ran until the cache was no longer full, a
        // limit of 3 with 3 entries drops the oldest before this add and ends at 3 again.
        m_lru.AddLast(name);

        return res;
    }

    /// <summary>
    /// ファイル名からリソースを削除します。
    /// </summary>
    /// <param name="name">削除するリソース名</param>
    /// <param name="removeWeak">WeakReferenceからも削除するかどうかのフラグです。</param>
    public void Remove(string name, bool removeWeak = false)
    {
        // Removing from the cache alone leaves the weak entry, so a later Load can hand back the
        // same object if it is still alive.
        if (m_lru.Contains(name))
        {
            m_lru.Remove(name);
            m_resources.Remove(name);
        }
        if (removeWeak && m_tracked.Keys.Contains(name))
        {
            m_tracked.Remove(name);
        }
    }

    // すべてのインスタンスに対してリソースをリロードします。
    public void ReloadResource(string name)
    {
        WeakReference w;
        // Only names whose object is still tracked and alive are reloaded; a dead entry is just
        // dropped.
        if (m_tracked.TryGetValue(name, out w))
        {
            if (w.IsAlive)
            {
                var x = (T)w.Target;
                // When loading succeeds, the subclasses here assign a new object to x. The weak
                // reference is then pointed at it through its Target property, and the cache entry
                // is swapped if the name is cached.
                ResourceLoad(name, ref x);
                w.GetType().GetProperty("Target").SetValue(w, x, null);
                if (m_resources.ContainsKey(name))
                {
                    m_resources[name] = x;
                }
                // A reloaded texture can change size, so the limits are checked again.
                UnloadLeastUsed();
            }
            else
            {
                m_tracked.Remove(name);
            }
        }
    }

    // すべてのインスタンスに対して指定したリソースをリロードします。
    public static void ReloadResourceAll(string name)
    {
        // Reaches every live cache with the same T. The static list is separate for each closed
        // generic type, so caches of other resource types are not touched.
        foreach (var w in m_allSharedResources)
        {
            if (w.IsAlive)
            {
                ((SharedResources<T>)w.Target).ReloadResource(name);
            }
        }
    }

    // もっとも使われていないリソースを削除します。
    protected void UnloadLeastUsed()
    {
        // Evicts from the front of m_lru, the least recently used end, until the subclass reports
        // room or the list is empty.
        while (IsCacheFull() && m_lru.Count > 0)
        {
            m_resources.Remove(m_lru.First.Value);
            m_lru.RemoveFirst();
        }
    }

    /// <summary>
    /// LRUキャッシュされているリソースを破棄します。
    /// </summary>
    public void Clear()
    {
        // Only the strong cache is cleared. Weak entries remain, so objects still referenced
        // elsewhere can be revived by Load.
        m_resources.Clear();
        m_lru.Clear();
    }

    /// <summary>
    /// 全てのインスタンスに対して、全てのLRUキャッシュされているリソースを破棄します。
    /// </summary>
    public static void ClearAll()
    {
        foreach (var w in m_allSharedResources)
        {
            if (w.IsAlive)
            {
                ((SharedResources<T>)w.Target).Clear();
            }
        }
    }

    //
    // member
    //

    protected Dictionary<string, T> m_resources = new Dictionary<string, T>();
    /// <summary>
    /// Weak references to loaded objects, kept past eviction so a still-referenced object is not
    /// loaded twice.
    /// </summary>
    protected Dictionary<string, WeakReference> m_tracked = new Dictionary<string, WeakReference>();
    /// <summary>
    /// Usage order of the cached names, oldest first; it holds the same names as m_resources.
    /// </summary>
    protected LinkedList<string> m_lru = new LinkedList<string>();

    // 継承しているクラスのすべてのインスタンスを保持するリストです。
    protected static List<WeakReference> m_allSharedResources = new List<WeakReference>();

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public SharedResources()
    {
        // Dead instances are pruned on each construction, so the list does not keep growing with
        // discarded caches.
        foreach (var d in m_allSharedResources.Where(w => !w.IsAlive).ToList())
        {
            m_allSharedResources.Remove(d);
        }

        var futureThis = new WeakReference(this);
        if (!m_allSharedResources.Contains(futureThis))
        {
            m_allSharedResources.Add(new WeakReference(this));
        }
    }

    /// <summary>
    /// 指定したリソースが指定したマジックであるかどうかを判定します。
    /// </summary>
    /// <param name="data">リソース。</param>
    /// <param name="magic">マジック。</param>
    /// <returns>フォーマットがマジックと一致しているかどうか。</returns>
    public static bool CheckMagic(byte[] data, string magic)
    {
        // Compares the leading bytes with the magic's character codes; data shorter than the magic
        // never matches.
        if (data.Length < magic.Length) return false;
        for (var i = 0; i < magic.Length; ++i)
        {
            if (data[i] != Convert.ToByte(magic[i])) return false;
        }
        return true;
    }
}

/// <summary>
/// テキスト形式のジェスチャーデータを管理するリソースマネージャーです。
/// </summary>
public class SharedAnimations : SharedResources<Animation>
{
    /// <summary>
    /// レジスト可能なリソースキャッシュの個数の定数。設定しない場合は0で無限にキャッシュされます。
    /// </summary>
    protected int m_limitCount = 0;

    /// <summary>
    /// キャッシュ可能なリソースの限界個数を取得・設定します。設定しない場合は0で無限にレジストされます。
    /// </summary>
    public int LimitCount
    {
        get
        {
            return m_limitCount;
        }

        set
        {
            m_limitCount = value;
            UnloadLeastUsed();
        }
    }

    /// <summary>
    /// リソースをロードします。
    /// </summary>
    protected override bool ResourceLoad(string name, ref Animation anim)
    {
        // Missing or empty text fails the load; otherwise success depends on the XML parse.
        var data = ResourcesProvider.LoadText(name);
        if (string.IsNullOrEmpty(data))
        {
            return false;
        }

        anim = new Animation();
        return anim.LoadXML(data);
    }

    /// <summary>
    /// リソースキャッシュが管理できなくなっているかどうかを判定します。
    /// </summary>
    /// <returns>キャッシュが一杯かどうか。</returns>
    protected override bool IsCacheFull()
    {
        // A limit of 0 or below means no count limit; with a limit of 10, the cache counts as full
        // at 10 entries.
        return m_limitCount > 0 && m_lru.Count >= m_limitCount;
    }
}

/// <summary>
/// AudioClipを管理するリソースマネージャーです。
/// </summary>
public class SharedSounds : SharedResources<AudioClip>
{
    /// <summary>
    /// AudioClipをロードします。
    /// </summary>
    protected override bool ResourceLoad(string name, ref AudioClip clip)
    {
        var data = ResourcesProvider.LoadData(name);
        if (data == null) return false;

        // check magic
        var format = RuntimeAudioClipLoader.AudioFormat.unknown;
        // The format is chosen from the leading bytes, and anything unrecognised is handed over as
        // mp3.
        if (CheckMagic(data, "OggS"))
        {
            format = RuntimeAudioClipLoader.AudioFormat.ogg;
        }
        else if (CheckMagic(data, "RIFF"))
        {
            format = RuntimeAudioClipLoader.AudioFormat.wav;
        }
        else if (CheckMagic(data, "FORM"))
        {
            format = RuntimeAudioClipLoader.AudioFormat.aiff;
        }
        else
        {
            format = RuntimeAudioClipLoader.AudioFormat.mp3;
        }

        var stream = new MemoryStream(data);
        var is2D = true;
        try
        {
            // Only ArgumentException becomes a failed load; other exceptions reach the caller.
            clip = RuntimeAudioClipLoader.Manager.Load(stream, format, name, is2D, is2D, true);
        }
        catch (ArgumentException)
        {
            return false;
        }
        return clip != null;
    }

    /// <summary>
    /// レジスト可能なリソースキャッシュの個数の定数。設定しない場合は0で無限にキャッシュされます。
    /// </summary>
    protected int m_limitCount = 0;

    /// <summary>
    /// キャッシュ可能なリソースの限界個数を取得・設定します。設定しない場合は0で無限にキャッシュされます。
    /// </summary>
    public int LimitCount
    {
        get
        {
            return m_limitCount;
        }

        set
        {
            m_limitCount = value;
            UnloadLeastUsed();
        }
    }

    /// <summary>
    /// リソースキャッシュが管理できなくなっているかどうかを判定します。
    /// </summary>
    /// <returns>キャッシュが一杯かどうか。</returns>
    protected override bool IsCacheFull()
    {
        // Same count rule as the animation cache: 0 means unlimited.
        return m_limitCount > 0 && m_lru.Count >= m_limitCount;
    }
}

/// <summary>
/// Texture2Dを管理するリソースマネージャです。
/// </summary>
public class SharedTextures : SharedResources<Texture2D>
{
    /// <summary>
    /// Texture2Dをロードします。
    /// </summary>
    protected override bool ResourceLoad(string name, ref Texture2D tex)
    {
        var data = ResourcesProvider.LoadData(name);
        if (data == null) return false;

        // Format checks run in order: KTX, DDS, BMP by its two leading bytes, TGA, and otherwise
        // Texture2D.LoadImage.
        if (KTXLoader.IsKTXTexture(data))
        {
            tex = KTXLoader.Load(data);
        }
        else if (DDSLoader.IsDDSTexture(data))
        {
            tex = DDSLoader.Load(data, -1);
        }
        else if (data.Length > 2 && data[0] == 0x42 && data[1] == 0x4d)
        {
            // bmp
            var loader = new B83.Image.BMP.BMPLoader()
            {
                ForceAlphaReadWhenPossible = true
            };
            var bmp = loader.LoadBMP(data);
            if (bmp != null)
            {
                tex = bmp.ToTexture2D();
            }
        }
        else if (TGALoader.IsTGATexture(data))
        {
            tex = TGALoader.Load(data, -1);
        }
        else
        {
            // The 2x2 size is a placeholder that LoadImage replaces, and true marks the texture
            // non-readable after upload. A failed decode destroys the texture so it is not left
            // behind.
            tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            if (!tex.LoadImage(data, true))
            {
                UnityEngine.Object.Destroy(tex);
                tex = null;
            }
        }
        if (tex == null) return false;

        // Textures are named after the resource name they were loaded from.
        tex.name = name;
        return true;
    }

    protected int m_limitCount = 0;
    /// <summary>
    /// Byte budget as estimated by GetMemSize; 0 disables it.
    /// </summary>
    protected int m_memLimitCount = 0;

    /// <summary>
    /// キャッシュ可能なリソースの限界個数を取得・設定します。設定しない場合は0で無限にキャッシュされます。
    /// </summary>
    public int LimitCount
    {
        get
        {
            return m_limitCount;
        }
        set
        {
            m_limitCount = value;
            UnloadLeastUsed();
        }
    }

    /// <summary>
    /// キャッシュの限界メモリ量を取得・設定します。0で無限のメモリ量が確保できます。
    /// </summary>
    public int MemLimitCount
    {
        get
        {
            return m_memLimitCount;
        }
        set
        {
            m_memLimitCount = value;
            // Lowering either limit evicts right away.
            UnloadLeastUsed();
        }
    }

    /// <summary>
    /// リソースキャッシュが管理できなくなっているかどうかを判定します。
    /// </summary>
    /// <returns>キャッシュが一杯かどうか。</returns>
    protected override bool IsCacheFull()
    {
        // 個数制限
        if (m_limitCount > 0 && m_lru.Count >= m_limitCount)
        {
            return true;
        }

        // メモリ制限
        if (m_memLimitCount > 0 && GetMemSize() >= m_memLimitCount)
        {
            // The total is recomputed over all cached textures on every check, so each eviction
            // step walks the whole cache.
            return true;
        }

        return false;
    }

    // 使用メモリを取得します。
    private int GetMemSize()
    {
        int total = 0;
        foreach (var r in m_resources.Values)
        {
            total += GetMemSize(r);
        }
        return total;
    }

    /// <summary>
    /// 指定したテクスチャオブジェクトのメモリ使用量を取得します。
    /// </summary>
    /// <param name="tex">取得対象のテクスチャ。</param>
    /// <returns>メモリサイズ。</returns>
    public static int GetMemSize(Texture2D tex)
    {
        // 基本メモリサイズ
        int size = GetMip0Size(tex);

        // Mipmap を加算
        if (tex.mipmapCount > 1)
        {
            // The mip chain is approximated by scaling by the square root of 2: a 256x256 RGBA32
            // texture estimated at 262144 bytes counts as 370727 with mipmaps.
            size = (int)(size * Mathf.Sqrt(2));
        }

        return size;
    }

    /// <summary>
    /// mipmapの枚数を１としたときのテクスチャの総メモリ容積を取得する。
    /// </summary>
    /// <param name="tex">テクスチャインスタンス</param>
    /// <returns>mip0のメモリ容積</returns>
    private static int GetMip0Size(Texture2D tex)
    {
        // Formats the device cannot sample are estimated as expanded to 3 or 4 bytes per pixel.
        if (!SystemInfo.SupportsTextureFormat(tex.format))
        {
            // テクスチャがそのままの状態では対応していない場合はRGB24かRGBa32に戻す
            switch (tex.format)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.DXT1:
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC2_RGB:
                    return tex.width * tex.height * 3;
                default:
                    return tex.width * tex.height * 4;
            }
        }
        else
        {
            switch (tex.format)
            {
                case TextureFormat.RGB24:
                    // RGB24 rows are padded to a multiple of 4 bytes: width 5 gives 15 bytes,
                    // rounded up to 16 per row.
                    return (((tex.width * 3) + 0x03) / 4) * tex.height * 4;
                case TextureFormat.RGBA32:
                    return (tex.width * tex.height) * 4;
                case TextureFormat.RGB565:
                case TextureFormat.RGBA4444:
                    return (tex.width * tex.height) * 2;
                case TextureFormat.DXT1:
                    // Counts 4x4 blocks, with each size raised to at least 4; 256x256 DXT1 gives
                    // 64 * 64 * 8 = 32768 bytes.
                    return (tex.width < 4 ? 4 : tex.width) / 4 * (tex.height < 4 ? 4 : tex.height) / 4 * 8;
                case TextureFormat.DXT5:
                    return (tex.width < 4 ? 4 : tex.width) / 4 * (tex.height < 4 ? 4 : tex.height) / 4 * 16;
                case TextureFormat.ETC_RGB4:
                case TextureFormat.ETC2_RGB:
                    // Sizes round up to whole 4x4 blocks, so a 6x6 texture counts as 2 * 2 blocks.
                    return (((tex.width + 3) >> 2) * ((tex.height + 3) >> 2)) * 8;
                case TextureFormat.ETC2_RGBA1:
                case TextureFormat.ETC2_RGBA8:
                    return (((tex.width + 3) >> 2) * ((tex.height + 3) >> 2)) * 16;
                case TextureFormat.PVRTC_RGB4:
                case TextureFormat.PVRTC_RGBA4:
                    // Four bits per pixel, with each size raised to at least 8: a 4x4 texture
                    // counts as (8 * 8 * 4 + 7) / 8 = 32 bytes.
                    return (((tex.width < 8 ? 8 : tex.width) * (tex.height < 8 ? 8 : tex.height) * 4) + 7) / 8;
                default:
                    // Other formats fall back to 4 bytes per pixel.
                    return (tex.width * tex.height * 4);
            }
        }
   }
}
}
