namespace QuavoTo
{
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// リソースに付加されたメタ情報を取得する機能を提供するクラスです。
/// </summary>
public class ResourceMeta
{
    /// <summary>
    /// ResourcesProviderからメタ情報を取得する機能を提供する、継承先が実装すべきインターフェースです。
    /// </summary>
    public interface Provider
    {
        /// <summary>
        /// ResourceMetaを取得します。
        /// </summary>
        /// <param name="name">ResourceMetaを取得したいリソースの名前。</param>
        /// <returns>ResourceMeta。</returns>
        ResourceMeta GetMeta(string name);
    }

    // ResourceMetaを取得する機能を提供するResourceMetaのインスタンス。
    private static Provider m_provider;

    /// <summary>
    /// ResourceMetaを取得します。
    /// </summary>
    /// <param name="name">ResourceMetaを取得したいリソースの名前。</param>
    /// <returns>ResourceMeta。</returns>
    public static ResourceMeta GetMeta(string name)
    {
        // Returns null until SetProvider has been called, so callers must handle null.
        if (m_provider != null)
        {
            return m_provider.GetMeta(name);
        }
        return null;
    }

    /// <summary>
    /// string形式で部分的に各型に変換するデータが含まれるディクショナリ。
    /// </summary>
    public Dictionary<string, string> meta { get; private set; }

    /// <summary>
    /// 指定したキーのデータが含まれているかどうかを判定します。
    /// </summary>
    /// <param name="name">データのキー。</param>
    /// <returns>含まれているかどうか。含まれているとき、true。</returns>
    public bool Has(string name)
    {
        // A key that maps to null counts as absent here and in every getter.
        return GetValue(name) != null;
    }

    /// <summary>
    /// 指定したキーに対応する文字列を取得します。
    /// </summary>
    /// <param name="name">データのキー。</param>
    /// <param name="defaultValue">データが見つからなかったとき取得できる文字列。</param>
    /// <returns>データ。</returns>
    public string GetString(string name, string defaultValue = "")
    {
        var value = GetValue(name);
        if (value != null)
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// 指定したキーに対応する単精度浮動小数点数を取得します。
    /// </summary>
    /// <param name="name">データのキー。</param>
    /// <param name="defaultValue">データが見つからなかったとき取得できる単精度浮動小数点数。</param>
    /// <returns>データ。</returns>
    public float GetFloat(string name, float defaultValue = 0.0f)
    {
        var value = GetValue(name);
        if (value != null)
        {
            // The invariant culture keeps "1.5" parsing the same under any device locale. Text
            // that is not a number throws instead of returning the default.
            return float.Parse(value, CultureInfo.InvariantCulture);
        }
        return defaultValue;
    }

    /// <summary>
    /// 指定したキーに対応する整数を取得します。
    /// </summary>
    /// <param name="name">データのキー。</param>
    /// <param name="defaultValue">データが見つからなかったとき取得できる整数。</param>
    /// <returns>データ。</returns>
    public int GetInt(string name, int defaultValue = 0)
    {
        var value = GetValue(name);
        if (value != null)
        {
            // Unlike GetFloat, this uses the current culture. Text such as "1.5" throws.
            return int.Parse(value);
        }
        return defaultValue;
    }

    /// <summary>
    /// 指定したキーに対応する論理値を取得します。
    /// </summary>
    /// <param name="name">データのキー。</param>
    /// <param name="defaultValue">データが見つからなかったとき取得できる論理値。</param>
    /// <returns>データ。</returns>
    public bool GetBool(string name, bool defaultValue = false)
    {
        var value = GetValue(name);
        if (value != null)
        {
            // This accepts "true" or "false" in any case. Text such as "1" throws.
            return bool.Parse(value);
        }
        return defaultValue;
    }

    /// <summary>
    /// ResourceMetaを取得する機能を提供するインスタンスを設定します。
    /// </summary>
    public static void SetProvider(Provider provider)
    {
        // There is one provider per process. Passing null makes GetMeta return null again.
        m_provider = provider;
    }

    /// <summary>
    /// 指定したキーに対応するデータをstring型で取得をします。
    /// </summary>
    /// <param name="name">取得したいデータのキー。</param>
    /// <returns>データ。</returns>
    string GetValue(string name)
    {
        string value;
        // A null dictionary is treated as empty.
        if (meta != null && meta.TryGetValue(name, out value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public ResourceMeta(Dictionary<string, string> meta)
    {
        // The dictionary is kept as given, not copied.
        this.meta = meta;
    }
}
}
