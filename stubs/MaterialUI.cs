// Stand-in for the MaterialUI asset: the ripple only has its enabled flag, the tab view records its page.
using UnityEngine;

namespace MaterialUI
{
    public class MaterialRipple : MonoBehaviour { }

    public class TabView : MonoBehaviour
    {
        public int page;
        public void SetPage(int index) => page = index;
    }
}
