/*
 * Queues dialogue text and shows it a line at a time. ParseDialogue stages trimmed, non-blank
 * lines, SetParticipantPortraits records the speakers, and BeginConversation moves the staged
 * lines into the queue, each tagged with those speakers. NextLine shows the head of the queue and
 * drops it. Once the queue is empty, it hides the text, disables the component and runs the
 * collected end callbacks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia
{
    /// <summary>
    /// Shows dialogues line by line over the screen: a click or Space/Return shows the next line, and after the last one
    /// the end callbacks run once. A dialogue begun while one is shown follows it. Enabled only while it shows one.
    /// </summary>
    public class ConversationSystem : MonoBehaviour, IPointerClickHandler
    {
        public static ConversationSystem Instance { get; private set; }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        public DefaultDelegate conversationEndCallback;

        [SerializeField]
        private TMP_Text lineText;

        private readonly List<string> parsed = new List<string>();
        /// <summary>
        /// Kept in step with speakers: each line adds one entry to both, and both lose their first
        /// entry together.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        private readonly List<string> speakers = new List<string>();
        private string participants;

        private void Awake()
        {
            Instance = this;
            enabled = false;
            lineText.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void ParseDialogue(string text)
        {
            parsed.Clear();
            foreach (string line in text.Split('\n'))
            {
                if (line.Trim().Length > 0)
                    parsed.Add(line.Trim());
            }
        }

        public void SetParticipantPortraits(GameObject left, GameObject right)
        {
            // A missing portrait shows as "-", e.g. only a left object named Owl gives "Owl & -".
            participants = (left != null ? left.name : "-") + " & " + (right != null ? right.name : "-");
        }

        /// <summary>
        /// Returns false and changes nothing when no lines are staged. Otherwise the new lines go
        /// after any lines still showing, so only a conversation that starts while none is shown
        /// displays its first line at once. End callbacks pile up and all run together when the
        /// combined queue is done.
        /// </summary>
        public bool BeginConversation(DefaultDelegate endCallback)
        {
            if (parsed.Count == 0)
                return false;
            foreach (string line in parsed)
            {
                lines.Add(line);
                speakers.Add(participants);
            }
            parsed.Clear();
            conversationEndCallback += endCallback;
            if (!enabled)
            {
                enabled = true;
                lineText.gameObject.SetActive(true);
                NextLine();
            }
            return true;
        }

        private void Update()
        {
            if (GInput.GetKeyDown(KeyCode.Space) || GInput.GetKeyDown(KeyCode.Return))
                NextLine();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            NextLine();
        }

        private void NextLine()
        {
            if (lines.Count > 0)
            {
                lineText.text = lines[0];
                Debug.Log("Conversation (" + speakers[0] + "): " + lines[0]);
                lines.RemoveAt(0);
                speakers.RemoveAt(0);
                return;
            }
            Debug.Log("Conversation ended");
            enabled = false;
            lineText.gameObject.SetActive(false);
            // Cleared before the call, so a callback that begins a new conversation keeps its own
            // end callback for that new conversation.
            DefaultDelegate callback = conversationEndCallback;
            conversationEndCallback = null;
            if (callback != null)
                callback();
        }
    }
}
