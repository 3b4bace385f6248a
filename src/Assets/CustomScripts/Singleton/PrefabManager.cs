/*
 * Loads prefabs from Unity Resources, keeps each loaded asset in a path-keyed cache and
 * instantiates copies under a given parent. A resource index parsed once from the Custom/resList
 * XML text asset lets ConfigurePrefabs rewrite the path values of four name maps. A prefab name
 * then resolves to a file under Custom/, or under a per-language subfolder when a language code is
 * given. Matching uses the file name alone, so a later remap pass overrides an earlier one.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    public class PrefabManager : SingletonMonoBehaviour<PrefabManager>
    {

        static List<ResFile> resourcesList;
        /// <summary>
        /// Parsed on first access and kept in a static field for the rest of the run.
        /// </summary>
        public static List<ResFile> ResourcesList
        {
            get
            {
                if (null == resourcesList)
                {
                    resourcesList = XmlUtil.DeserializeXml<List<ResFile>>(UnityEngine.Resources.Load<UnityEngine.TextAsset>("Custom/resList").text);
                    UnityEngine.Debug.LogFormat("{0} assets loaded from the resourcesList", resourcesList.Count);
                }
                return resourcesList;
            }
        }
        /// <summary>
        /// Failed loads are stored as null too, so a missing prefab is not loaded again and logs an
        /// error on every request.
        /// </summary>
        private Dictionary<string, UnityEngine.GameObject> pooledPrefabs = new Dictionary<string, UnityEngine.GameObject>();

        public static UnityEngine.GameObject LoadPrefab(string prefabPath, UnityEngine.Transform _parent, System.Action<UnityEngine.GameObject> onInstantiate = null)
        {
            UnityEngine.GameObject prefabObj = null;
            UnityEngine.GameObject instantiated = null;
            if (SingletonMonoBehaviour<PrefabManager>.Instance.pooledPrefabs.ContainsKey(prefabPath))
            {
                prefabObj = SingletonMonoBehaviour<PrefabManager>.Instance.pooledPrefabs[prefabPath];
            }
            else
            {
                float loadTime = UnityEngine.Time.realtimeSinceStartup;
                string firstFolder = prefabPath.Split('/').FirstOrDefault();
                // Paths whose first segment is neither Custom nor Prefabs get a Prefabs/ prefix;
                // for example, "ui/Button" is loaded as "Prefabs/ui/Button".
                if (firstFolder != "Custom" && firstFolder != "Prefabs")
                {
                    prefabPath = "Prefabs/" + prefabPath;
                }

                prefabObj = (UnityEngine.GameObject)UnityEngine.Resources.Load(prefabPath);
                loadTime = UnityEngine.Time.realtimeSinceStartup - loadTime;
                // Removing any existing entry first keeps Add from throwing when the prefixed path
                // is already cached.
                if (SingletonMonoBehaviour<PrefabManager>.Instance.pooledPrefabs.ContainsKey(prefabPath))
                {
                    SingletonMonoBehaviour<PrefabManager>.Instance.pooledPrefabs.Remove(prefabPath);
                }
                SingletonMonoBehaviour<PrefabManager>.Instance.pooledPrefabs.Add(prefabPath, prefabObj);
            }

            if (prefabObj != null)
            {
                instantiated = UnityEngine.Object.Instantiate(prefabObj) as UnityEngine.GameObject;
                // With worldPositionStays set to false, the copy keeps the prefab's local
                // transform values relative to the new parent. The callback runs after parenting.
                instantiated.transform.SetParent(_parent, false);
                if(onInstantiate != null) { onInstantiate(instantiated); }
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("Prefab not found: {0}", prefabPath);
            }

            return instantiated;
        }
        private static void RemapPrefabNamesFields(Dictionary<string, string> paths, string overrideSubFolder)
        {
            // The "Custom/" filter also matches the localized subfolders, so which entry the first
            // pass picks can depend on index order.
            List<ResFile> validList = ResourcesList.Where((r) => r.filePath.Contains(overrideSubFolder)).ToList();
            // The keys are copied to a list because assigning values while enumerating the
            // dictionary's Keys would throw.
            paths.Keys.ToList().ForEach((key) =>
            {
                // Only the last path segment is matched: "Prefabs/Dialog" looks for an index entry
                // named "Dialog" and, if found, takes that entry's full path.
                string prefabName = paths[key].Split('/').Last();
                ResFile resFile = validList.Find((res) => res.fileName == prefabName);
                if (null != resFile)
                {
                    paths[key] = resFile.filePath;
                }
            });
        }
        public static void ConfigurePrefabs(string projectName = "", string langCode = "")
        {
            string prefabsRoot = "";

            prefabsRoot = "Custom/";
            UnityEngine.Debug.LogFormat("ConfigurePrefabs.prefabsRoot:{0}", prefabsRoot);
            RemapPrefabNamesFields(ENGINE_V1_COMPONENT.Map, prefabsRoot);
            RemapPrefabNamesFields(ModalName.Map, prefabsRoot);            
            RemapPrefabNamesFields(GAME_COMPONENT.Map, prefabsRoot);
            RemapPrefabNamesFields(WindowName.Map, prefabsRoot);

            // The localized pass runs after the Custom/ pass, so names present in that language's
            // folder override, and all other names keep the path set by the first pass.
            if (!string.IsNullOrEmpty(langCode))
            {
                prefabsRoot = "Custom/localized/" + langCode + "/";
                UnityEngine.Debug.LogFormat("ConfigurePrefabs.prefabsRoot.localized:{0}", prefabsRoot);
                RemapPrefabNamesFields(ENGINE_V1_COMPONENT.Map, prefabsRoot);                
                RemapPrefabNamesFields(ModalName.Map, prefabsRoot);                
                RemapPrefabNamesFields(GAME_COMPONENT.Map, prefabsRoot);                
                RemapPrefabNamesFields(WindowName.Map, prefabsRoot);
            }


        }
        /// <summary>
        /// One entry of the XML resource index; public fields let XmlUtil deserialise it.
        /// </summary>
        public class ResFile
        {
            public string fileName;
            public string filePath;
            public string langCode;
        }

    }
}
