/*
 * Shows and hides one progress dialog through static calls that reach the instance set in Awake.
 * Show fills the text and toggles the spinner and cancel button before activating the dialog;
 * before any instance exists it only logs.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.ui
{
    /// <summary>
    /// The dialog shown while the game waits for something, e.g. the game server's answer.
    /// </summary>
    public class ProgressDialogUI : MonoBehaviour
    {
        private static ProgressDialogUI instance;

        [SerializeField]
        private GameObject dialog;
        [SerializeField]
        private TMP_Text progressText;
        [SerializeField]
        private GameObject spinner;
        [SerializeField]
        private GameObject cancelButton;

        private void Awake()
        {
            instance = this;
        }

        public static void ShowProgressDialog(string text, bool showSpinner, bool cancellable)
        {
            Debug.Log("Progress: " + text);
            if (instance == null)
                return;
            instance.progressText.text = text;
            instance.spinner.SetActive(showSpinner);
            instance.cancelButton.SetActive(cancellable);
            instance.dialog.SetActive(true);
        }

        public static void CloseProgressDialog()
        {
            // Checking activeSelf keeps the close log to dialogs that were actually open; with no
            // instance nothing happens.
            if (instance != null && instance.dialog.activeSelf)
            {
                Debug.Log("Progress closed");
                instance.dialog.SetActive(false);
            }
        }
    }
}
