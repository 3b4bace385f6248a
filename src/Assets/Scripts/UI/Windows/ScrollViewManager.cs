using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// Start and Update are empty, so attaching this changes no behaviour.
    /// </summary>
    public class ScrollViewManager : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
