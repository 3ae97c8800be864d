/*
 * Lists the current user's player groups as copies of a template entry, rebuilt each time the menu
 * is shown and whenever the group dialog reports a change. The create button and every entry's
 * rename button reuse the same dialog, setting its purpose, the group to rename and the refresh
 * callback before MenuManager shows it.
 */
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// The user's player groups: an entry for each (copied from the entry template, with a button to rename the group)
    /// and a button to create a new group, both through the group dialog.
    /// </summary>
    public class PlayerGroupsMenu : BaseMenu
    {
        private const float EntryHeight = 50f;

        [SerializeField]
        private CreatePlayerGroup groupDialog;
        [SerializeField]
        private PlayerGroupUIEntry entryTemplate;

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            ListGroups();
        }

        public void ShowCreateGroup()
        {
            groupDialog.dialogPurpose = CreatePlayerGroup.DialogPurpose.CreateNewGroup;
            groupDialog.OnGroupUpdated = ListGroups;
            MenuManager.Instance.ShowMenu(groupDialog);
        }

        private void ShowRenameGroup(PlayerGroup group)
        {
            groupDialog.dialogPurpose = CreatePlayerGroup.DialogPurpose.RenameGroup;
            groupDialog.GroupToRename = group;
            groupDialog.OnGroupUpdated = ListGroups;
            MenuManager.Instance.ShowMenu(groupDialog);
        }

        private void ListGroups()
        {
            // Includes inactive children, so the template itself is found and must be kept; the
            // old copies are removed before the new ones are added.
            foreach (PlayerGroupUIEntry old in GetComponentsInChildren<PlayerGroupUIEntry>(true))
            {
                if (old != entryTemplate)
                    Destroy(old.gameObject);
            }
            var groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
            Debug.Log("Player groups: " + string.Join(", ", groups.ConvertAll(g => g.groupName)));
            for (int i = 0; i < groups.Count; i++)
            {
                PlayerGroup group = groups[i];
                PlayerGroupUIEntry entry = Instantiate(entryTemplate, entryTemplate.transform.parent);
                entry.name = "Group " + group.groupName;
                // Entries stack downward from the template in world space, e.g. the third group (i
                // = 2) sits 100 units below it.
                entry.transform.position = entryTemplate.transform.position + Vector3.down * EntryHeight * i;
                entry.Group = group;
                entry.groupName.text = group.groupName;
                entry.infoText.text = "#" + group.groupID;
                // The copy is activated so it shows even when the template is hidden.
                entry.gameObject.SetActive(true);
                Button rename = entry.GetComponentInChildren<Button>();
                rename.name = "Rename " + group.groupName;
                // group is declared inside the loop, so each button's lambda renames its own
                // group.
                rename.onClick.AddListener(() => ShowRenameGroup(group));
            }
        }
    }
}
