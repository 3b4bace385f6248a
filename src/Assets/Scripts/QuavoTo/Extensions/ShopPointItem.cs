/*
 * MonoBehaviour with empty Start and Update methods and no state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ShopPointItem : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
