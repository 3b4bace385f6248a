/*
 * Localizes a UI hierarchy. Load gathers Text components once, then on every call rewrites each
 * one through MasterDataManager.I18N with the user's language id. It also swaps Image sprites for
 * same-named sprites under the current language's folder in PrefabManager.ResourcesList. Start
 * runs Load once; calling Load again re-applies both passes without gathering again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
public class I18nComponent : MonoBehaviour
{
    public static string LOCALIZED_RESOURCES { get { return "Custom/localized"; } }

    public AdaptType type = AdaptType.WITH_CHILDREN;

    public List<ComponentData> TxtComponents = new List<ComponentData>();

    public bool Initialized { get; private set; }

    public static List<PrefabManager.ResFile> LocalizedResourcesList
    {
        get
        {
            // Fallback folder segment used when no current language is set, so only files under
            // that literal folder match.
            string isoName = "UNKNOW";
            LanguageMasterData languageMasterData = SingletonMonoBehaviour<MasterDataManager>.Instance.CurrentLanguage;
            if (languageMasterData != null)
            {
                isoName = languageMasterData.isoName;
            }
            // For an isoName of "en" the filter text is "Custom/localized/en/", and it may match
            // anywhere inside each file path.
            string currentLocalizedPath = LOCALIZED_RESOURCES + "/" + isoName + "/";
            return (from r in PrefabManager.ResourcesList
                    where r.filePath.Contains(currentLocalizedPath)
                    select r).ToList<PrefabManager.ResFile>();
        }
    }

    public void Load()
    {
        int languageId = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId;
        // Gathering happens only on the first call; later calls reuse the list, so the text
        // captured then stays the translation source.
        if (!Initialized)
        {
            Text txt = GetComponent<Text>();
            if (txt)
            {
                TxtComponents.Add(new ComponentData(txt));
            }

            // 添加该控件以及所有子控件
            if (type == AdaptType.WITH_CHILDREN)
            {
                GetComponentsInChildren<Text>(true).ForEach(c =>
                {
                    // A Text is skipped only when its direct parent carries a Dropdown; Texts
                    // without a parent are kept.
                    if (!c.transform.parent || (c.transform.parent && !c.transform.parent.GetComponent<Dropdown>()))
                    {
                        TxtComponents.Add(new ComponentData(c));
                    }
                });
            }
        }
        TxtComponents.ForEach(c =>
        {
            c.Localize(languageId);
        });
        ImageLocalization();
        Initialized = true;
    }

    void Start()
    {
        this.Load();
    }

    private void ImageLocalization()
    {
        GetComponentsInChildren<Image>(true).ForEach(delegate (Image image)
         {
             if (!image.sprite)
             {
                 return;
             }

             // LocalizedResourcesList is rebuilt for every image that has a sprite, and the first
             // resource whose file name equals the sprite name wins.
             PrefabManager.ResFile resFile = LocalizedResourcesList.FirstOrDefault((PrefabManager.ResFile r) => r.fileName == image.sprite.name);

             if (resFile != null)
             {
                 Sprite sprite = Resources.Load<Sprite>(resFile.filePath);
                 if (sprite)
                 {
                     image.sprite = sprite;
                 }
             }
         });
    }

    public class ComponentData
    {
        /// <summary>
        /// Captured at construction; Localize always translates from this value, never from the
        /// current text.
        /// </summary>
        private string InitialValue { get; set; }

        public Text component { get; set; }

        public ComponentData(Text txt)
        {
            InitialValue = txt.text;
            component = txt;
        }

        public void Localize(int languageId)
        {
            if (component)
            {
                component.text = SingletonMonoBehaviour<MasterDataManager>.Instance.I18N(InitialValue, languageId);
            }
        }
    }

    public enum AdaptType
    {
        ATTACHED_COMPONENT_ONLY,
        WITH_CHILDREN,
    }
}
}
