using System.Collections.Generic;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The menus scene's menus: shows one at a time, keeping the shown ones in a stack to go back through,
    /// and the error dialog over them.
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        public delegate void MenuDelegate(GameObject lastMenu);

        /// <summary>
        /// Awake sets it to the latest instance. OnDestroy clears it only when it still points to
        /// that instance, so destroying an older one leaves a newer one in place.
        /// </summary>
        public static MenuManager Instance { get; private set; }

        /// <summary>
        /// Raised when the player enters the menus from a module, with the menu shown before (null if none).
        /// </summary>
        public event MenuDelegate OnEnteringMenusListener;

        [SerializeField]
        private BaseMenu firstMenu;
        [SerializeField]
        private GameObject errorDialog;
        [SerializeField]
        private TMP_Text errorTitle;
        [SerializeField]
        private TMP_Text errorText;

        /// <summary>
        /// The top is the menu on screen. The ones below are hidden but kept for going back.
        /// </summary>
        private readonly Stack<BaseMenu> shownMenus = new Stack<BaseMenu>();
        private DefaultDelegate messageCallback;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            if (firstMenu != null)
                ShowMenu(firstMenu);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void ShowMenu(BaseMenu menu)
        {
            if (shownMenus.Count > 0)
                shownMenus.Peek().gameObject.SetActive(false);
            shownMenus.Push(menu);
            Debug.Log("Menu " + menu.name + " shown");
            // ShowMenu never activates the new menu itself; that is left to OnShowMenu.
            menu.OnShowMenu();
        }

        /// <summary>
        /// Enters the menus from the module: tells the listeners, then shows the menu.
        /// </summary>
        public void EnterMenus(BaseMenu menu)
        {
            Debug.Log("Entering the menus");
            if (OnEnteringMenusListener != null)
                OnEnteringMenusListener(shownMenus.Count > 0 ? shownMenus.Peek().gameObject : null);
            ShowMenu(menu);
        }

        /// <summary>
        /// Hides every shown menu, back to the module.
        /// </summary>
        public void LeaveMenus()
        {
            // The first menu is popped too, so BackToPreviousMenu does nothing until a menu is
            // shown again.
            while (shownMenus.Count > 0)
                shownMenus.Pop().gameObject.SetActive(false);
            Debug.Log("Menus left");
        }

        /// <summary>
        /// Hides the shown menu and shows again the one it was shown over; the first menu stays.
        /// </summary>
        public void BackToPreviousMenu()
        {
            // Popping only with at least two menus keeps the bottom menu on the stack.
            if (shownMenus.Count < 2)
                return;
            shownMenus.Pop().gameObject.SetActive(false);
            BaseMenu previous = shownMenus.Peek();
            // Going back only reactivates the object, without calling OnShowMenu as ShowMenu does.
            previous.gameObject.SetActive(true);
            Debug.Log("Back to menu " + previous.name);
        }

        /// <summary>
        /// Shows a message in the dialog; the callback runs once the player has closed it.
        /// </summary>
        public void ShowMessageDialog(string title, string text, DefaultDelegate callback)
        {
            Debug.Log("Message dialog: " + title + ": " + text);
            errorTitle.text = title;
            errorText.text = text;
            errorDialog.SetActive(true);
            // A second call before the dialog closes replaces this callback, and the first one
            // then never runs.
            messageCallback = callback;
        }

        private void Update()
        {
            // Closing is seen by polling: the callback runs in the first Update that finds the
            // dialog inactive. It is cleared before the call, so a callback that opens a new
            // dialog keeps that dialog's callback.
            if (messageCallback == null || errorDialog.activeSelf)
                return;
            DefaultDelegate callback = messageCallback;
            messageCallback = null;
            callback();
        }

        /// <summary>
        /// A pending message callback is left as it is, and runs once this dialog is closed.
        /// </summary>
        public void ShowErrorDialog(string title, string text)
        {
            Debug.Log("Error dialog: " + title + ": " + text);
            errorTitle.text = title;
            errorText.text = text;
            errorDialog.SetActive(true);
        }
    }
}
