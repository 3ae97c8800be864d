/*
 * Drives one dialog that either creates a new player group or renames an existing one, chosen by
 * dialogPurpose; callers set it, along with GroupToRename, before the menu is shown. OnShowMenu
 * swaps the title and buttons for the chosen mode, and Update enables the buttons each frame from
 * the validator and the server connection. The button handlers queue a server call behind a
 * progress dialog. The callbacks close that dialog and, on success, return to the previous menu
 * and invoke OnGroupUpdated once before clearing it; failures show an error dialog, and an invalid
 * name also resets the field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.player;
using QuateVia.connection;
using QuateVia.user;
using QuateVia.Protobuf.Player;

namespace QuateVia.ui.menus
{
    public class CreatePlayerGroup : BaseMenu
    {
        [SerializeField]
        private TMP_InputField nameField;
        [SerializeField]
        private TMPInputFieldValidator inputFieldValidator;
        [SerializeField]
        private Button submitButton;
        [SerializeField]
        private Button renameButton;
        [SerializeField]
        private GameObject titleText;

        /// <summary>
        /// Set only in rename mode, so that a rejected rename can restore the name shown before
        /// editing.
        /// </summary>
        private string previousGroupName;

        public DefaultDelegate OnGroupUpdated { get; set; }

        public DialogPurpose dialogPurpose { get; set; }

        public PlayerGroup GroupToRename { get; set; }

        public enum DialogPurpose
        {
            CreateNewGroup,
            RenameGroup
        }

        private void Awake()
        {
            // Hands the name rules to the validator; Update reads its isValid flag to enable the
            // buttons.
            inputFieldValidator.textValidator = ValidateGroupName;
        }

        private bool ValidateGroupName(string text)
        {
            // Accepts 3 to 64 characters; e.g. "ab" fails and "abc" passes this check.
            if (text.Length <= 2 || text.Length > 64)
                return false;

            // Filter out reserved group name suffixes
            if (text.EndsWith("_default") || text.EndsWith("_archived"))
                return false;

            // Check every letter separately if allowed
            for (int i = 0; i < text.Length; ++i)
            {
                if (!IsValidCharacter(text[i]))
                {
                    return false;
                }
            }

            // Filter out any not unique groupnames
            var existingGroups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
            // Compares case-insensitively against all of the current user's groups. While
            // renaming, the group's own name is among them, so renaming "Team" to "team" also
            // fails.
            foreach (var existingGroup in existingGroups)
            {
                if (existingGroup.groupName.EqualsIgnoreCase(text))
                    return false;
            }

            return true;
        }

        public bool IsValidCharacter(char c)
        {
            // char.IsLetter and char.IsDigit accept Unicode letters and digits, not only ASCII;
            // apart from these, only space and - _ & + # ! % are allowed.
            return char.IsLetter(c) || char.IsDigit(c) || c == ' ' || c == '-' || c == '_' || c == '&' || c == '+' || c == '#' || c == '!' || c == '%';
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            if (dialogPurpose == DialogPurpose.CreateNewGroup)
            {
                // Create mode starts from an empty field without select-all.
                nameField.text = string.Empty;
                nameField.onFocusSelectAll = false;
                titleText.SetActive(true);
                submitButton.gameObject.SetActive(true);
                renameButton.gameObject.SetActive(false);
            }
            else
            {
                titleText.SetActive(false);
                submitButton.gameObject.SetActive(false);
                renameButton.gameObject.SetActive(true);

                // Returning here also skips the focus step below.
                if (GroupToRename == null)
                {
                    Debug.LogError("Trying to rename null-group!");
                    return;
                }
                nameField.text = GroupToRename.groupName;
                previousGroupName = GroupToRename.groupName;
                // Select-all on focus lets typing replace the old name at once.
                nameField.onFocusSelectAll = true;
            }

            // Focus to writing field
            if (!Game.IsMobile)
                nameField.ActivateInputField();
        }

        public void CreateGroup()
        {
            if (dialogPurpose == DialogPurpose.CreateNewGroup)
            {
                Debug.Log("Creating group named " + nameField.text);
                ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressCreateGroup"), true, false);
                // The lambda reads nameField.text when the queued call runs, not when it is
                // queued.
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.AddPlayerGroup(nameField.text, AddCallback);
                }, 10);
            }
        }

        public void RenameGroup()
        {
            if (dialogPurpose == DialogPurpose.RenameGroup)
            {
                Debug.Log("Renaming group " + GroupToRename.groupName + " -> " + nameField.text);
                ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    // GroupToRename and nameField.text are both read when the queued call runs.
                    GameServer.Instance.RenamePlayerGroup(GroupToRename, nameField.text, RenameCallback);
                }, 10);
            }
        }

        private void RenameCallback(GraphoStatusCode result, PlayerGroup group)
        {
            ProgressDialogUI.CloseProgressDialog();
            switch (result)
            {
                case GraphoStatusCode.OK:
                    Debug.Log("Player group " + group.groupName + " renamed");
                    MenuManager.Instance.BackToPreviousMenu();
                    // OnGroupUpdated is cleared after firing, so a handler runs once per success
                    // and must be set again for the next use.
                    if (OnGroupUpdated != null)
                        OnGroupUpdated();
                    OnGroupUpdated = null;
                    break;
                case GraphoStatusCode.InvalidGroupName:
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorInvalidName"));
                    Debug.LogError("Invalid group name");
                    // Restores the name from before editing; the create path clears the field
                    // instead.
                    nameField.text = previousGroupName;
                    break;
                default:
                    Debug.LogError("Renaming player group failed: " + result);
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups") + " " + result.ToString());
                    break;
            }
        }

        private void AddCallback(GraphoStatusCode result, string groupName, long groupID)
        {
            ProgressDialogUI.CloseProgressDialog();
            switch (result)
            {
                case GraphoStatusCode.OK:
                    Debug.Log("Player group " + groupName + " created");
                    MenuManager.Instance.BackToPreviousMenu();
                    if (OnGroupUpdated != null)
                        OnGroupUpdated();
                    OnGroupUpdated = null;
                    break;
                case GraphoStatusCode.InvalidGroupName:
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorInvalidName"));
                    Debug.LogError("Invalid group name");
                    nameField.text = string.Empty;
                    break;
                default:
                    Debug.LogError("Creating player group failed: " + result);
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorCreatingGroup") + " " + result.ToString());
                    break;
            }
        }

        private void Update()
        {
            // Recomputed every frame so the buttons follow validation and connection changes; the
            // rename button mirrors the submit button, and only one of them is shown per mode.
            submitButton.interactable = inputFieldValidator.isValid && GameServer.ConnectionAvailable;
            renameButton.interactable = submitButton.interactable;
        }
    }
}
