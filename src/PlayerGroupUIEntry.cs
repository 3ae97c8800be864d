/*
 * Holds a player group, a flag for whether its selection changed, and the toggle and text fields
 * that display it.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PlayerGroupUIEntry : MonoBehaviour
{
    public QuateVia.player.PlayerGroup Group { get; set; }
    public bool SelectionChanged { get; set; }

    public CustomCheckmarkToggle toggle;
    public TMP_Text groupName;
    public TMP_Text infoText;
}
