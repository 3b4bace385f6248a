/*
 * ScriptableObject for standalone build settings. Load reads it from Resources at
 * "Individual/config" into the static current instance and reports whether the asset was found.
 */
using UnityEngine;

namespace QuavoTo
{
[CreateAssetMenu(fileName = "standaloneConfig", menuName = "Configuration files/Standalone", order = 1)]
public class StandaloneConfigAsset : ScriptableObject
{
    const string CONFIG_PATH = "Individual/config";
    public static StandaloneConfigAsset current;

    public static string ApplicationIdentifier
    {
        get { return Application.identifier; }
        // The setter loads the asset first when current is unset, then writes the asset field; the
        // getter reads Application.identifier instead.
        set { if (!current) Load(); current.applicationIdentifier = value; }
    }
    public string applicationIdentifier;
    public string resourcesType;
    public int firstEpisodeID;
    public string steamID;
    public bool isPortrait;
    public Vector2 defaultResolution = new Vector2(1980, 1020);

    public static string bgmMenu
    {
        get { return "Custom/bgmMainMenu"; }
    }

    public static string introMovie
    {
        get { return "Custom/introMovie"; }
    }

    public static bool Load()
    {
        current = (StandaloneConfigAsset)Resources.Load(CONFIG_PATH, typeof(StandaloneConfigAsset));
        return current != null;
    }
}
}
