using UnityEngine;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// A menu screen: MenuManager shows it (OnShowMenu) and hides it when another menu is shown over it.
    /// </summary>
    public abstract class BaseMenu : MonoBehaviour
    {
        /// <summary>
        /// The overrides call this first, so the menu is active before they fill it.
        /// </summary>
        internal virtual void OnShowMenu()
        {
            gameObject.SetActive(true);
        }
    }
}
