/*
 * Makes each button in tabs select its tab: the content at the same index is activated, the others
 * are deactivated, and each tab's Animator has its "active" bool set to match. The chosen index is
 * kept so OnEnable can restore it whenever the object is shown again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class TabManager : MonoBehaviour
    {
        [SerializeField]
        Button[] tabs;
        [SerializeField]
        GameObject[] contents;
        int tabIndex = 0;
        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                // Copying the index gives each listener its own value; capturing i directly would
                // leave every listener seeing the loop's final value.
                int local_i = i;
                tabs[i].onClick.AddListener(
                    () => { SwitchTab(local_i); }
                    );
            }

            SwitchTab(tabIndex);
        }

        private void OnEnable()
        {
            SwitchTab(tabIndex);
        }

        public void SwitchTab(int index)
        {
            tabIndex = index;
            for (int i = 0; i < tabs.Length; i++)
            {
                Animator tabAnimator = tabs[i].gameObject.GetComponent<Animator>();
                //activate the corresponding tab
                contents[i].SetActive(i == index);
                //toggle active animation only if status : turn on or off
                tabAnimator.SetBool("active", (i == index));

            }
        }
        void Update()
        {

        }
    }
}
