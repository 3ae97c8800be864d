// The menus scene, as its scene file would hold it: the player groups menu (a list of groups, each with a rename
// button, and a button for a new group), the group dialog, the progress dialog and the error dialog.
using QuateVia.ui;
using QuateVia;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateViaHost
{
    public static class MenuScenes
    {
        public static void Register()
        {
            Host.RegisterScene("PlayerGroups", BuildPlayerGroups);
        }

        /// <summary>
        /// Standalone menus scene: the player groups menu becomes the manager's first menu.
        /// </summary>
        private static void BuildPlayerGroups()
        {
            new GameObject("EventSystem", typeof(EventSystem));
            GameObject canvas = Ui("Canvas", null, 640f, 360f, 1280f, 720f);
            PlayerGroupsMenu menu = BuildMenus(canvas);
            Host.Set(canvas.GetComponent<MenuManager>(), "firstMenu", menu);
        }

        /// <summary>
        /// The menu manager on the canvas with the menus and dialogs; gives the player groups menu.
        /// </summary>
        internal static PlayerGroupsMenu BuildMenus(GameObject canvas)
        {
            // The manager goes on the caller's canvas; callers look it up there after this
            // returns.
            MenuManager manager = canvas.AddComponent<MenuManager>();

            GameObject menuObject = Ui("PlayerGroupsMenu", canvas, 640f, 360f, 1280f, 720f);
            PlayerGroupsMenu menu = menuObject.AddComponent<PlayerGroupsMenu>();
            NewButton("NewGroupButton", menuObject, 1100f, 60f).onClick.AddListener(menu.ShowCreateGroup);
            // An entry template with toggle, name, info text and rename button; it stays inactive
            // and is given to the menu as entryTemplate.
            GameObject entryObject = Ui("GroupEntry", menuObject, 300f, 600f, 400f, 40f);
            PlayerGroupUIEntry entry = entryObject.AddComponent<PlayerGroupUIEntry>();
            entry.toggle = Ui("Toggle", entryObject, 120f, 600f, 30f, 30f).AddComponent<CustomCheckmarkToggle>();
            entry.toggle.checkmark = Ui("Checkmark", entry.toggle.gameObject, 120f, 600f, 20f, 20f);
            entry.groupName = Text("Name", entryObject, 260f, 600f);
            entry.infoText = Text("Info", entryObject, 380f, 600f);
            NewButton("RenameButton", entryObject, 460f, 600f);
            entryObject.SetActive(false);

            GameObject dialogObject = Ui("GroupDialog", canvas, 640f, 360f, 1280f, 720f);
            CreatePlayerGroup dialog = dialogObject.AddComponent<CreatePlayerGroup>();
            GameObject title = Ui("TitleText", dialogObject, 640f, 500f, 400f, 40f);
            title.AddComponent<TextMeshProUGUI>().text = "New group";
            GameObject field = Ui("NameField", dialogObject, 640f, 400f, 400f, 40f);
            Host.Set(dialog, "nameField", field.AddComponent<TMP_InputField>());
            Host.Set(dialog, "inputFieldValidator", field.AddComponent<TMPInputFieldValidator>());
            // The submit and rename buttons share one spot at (740, 300); each calls its own
            // dialog method.
            Button submit = NewButton("SubmitButton", dialogObject, 740f, 300f);
            submit.onClick.AddListener(dialog.CreateGroup);
            Button rename = NewButton("RenameGroupButton", dialogObject, 740f, 300f);
            rename.onClick.AddListener(dialog.RenameGroup);
            // Back returns through the manager to the previous menu.
            NewButton("BackButton", dialogObject, 540f, 300f).onClick.AddListener(manager.BackToPreviousMenu);
            Host.Set(dialog, "submitButton", submit);
            Host.Set(dialog, "renameButton", rename);
            Host.Set(dialog, "titleText", title);
            dialogObject.SetActive(false);
            Host.Set(menu, "groupDialog", dialog);
            Host.Set(menu, "entryTemplate", entry);

            GameObject progressObject = Ui("ProgressDialog", canvas, 640f, 360f, 1280f, 720f);
            ProgressDialogUI progress = canvas.AddComponent<ProgressDialogUI>();
            Host.Set(progress, "dialog", progressObject);
            Host.Set(progress, "progressText", Text("ProgressText", progressObject, 640f, 400f));
            Host.Set(progress, "spinner", Ui("Spinner", progressObject, 640f, 300f, 40f, 40f));
            Button cancel = NewButton("CancelButton", progressObject, 640f, 200f);
            // Cancel calls the static CloseProgressDialog.
            cancel.onClick.AddListener(ProgressDialogUI.CloseProgressDialog);
            Host.Set(progress, "cancelButton", cancel.gameObject);
            progressObject.SetActive(false);

            GameObject errorObject = Ui("ErrorDialog", canvas, 640f, 360f, 1280f, 720f);
            Host.Set(manager, "errorDialog", errorObject);
            Host.Set(manager, "errorTitle", Text("ErrorTitle", errorObject, 640f, 500f));
            Host.Set(manager, "errorText", Text("ErrorText", errorObject, 640f, 400f));
            // OK only hides the error dialog.
            NewButton("ErrorOkButton", errorObject, 640f, 200f).onClick.AddListener(() => errorObject.SetActive(false));
            errorObject.SetActive(false);
            return menu;
        }

        /// <summary>
        /// Parent first, then size and world position: rect.position is world space, so x and y are
        /// absolute, e.g. the entry's toggle lands at (120, 600) whatever the entry's own position.
        /// </summary>
        internal static GameObject Ui(string name, GameObject parent, float x, float y, float width, float height)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = Scenes.GuiLayer;
            if (parent != null) go.transform.SetParent(parent.transform, false);
            RectTransform rect = (RectTransform)go.transform;
            rect.sizeDelta = new Vector2(width, height);
            rect.position = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>
        /// Text boxes are a fixed 200×40.
        /// </summary>
        internal static TMP_Text Text(string name, GameObject parent, float x, float y)
        {
            return Ui(name, parent, x, y, 200f, 40f).AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// Buttons are a fixed 160×40 with no label.
        /// </summary>
        internal static Button NewButton(string name, GameObject parent, float x, float y)
        {
            return Ui(name, parent, x, y, 160f, 40f).AddComponent<Button>();
        }
    }
}
