/*
 * Destroys its own GameObject immediately when Awake runs, so this debug UI is removed.
 */
using UnityEngine;

namespace QuavoTo
{
    public class GlobalDebugUI : SingletonMonoBehaviour<GlobalDebugUI>
    {
        void Awake()
        {
            DestroyImmediate(this.gameObject);
        }
    }
}
