// The host program: creates the game for a GameID, runs frames, and turns typed commands into input.
// Commands, one per line: frames N | click NAME | type NAME TEXT | key KEYCODE | mouse X Y [down|up] | pause on|off | quit
// Frames run in real time (1/60 s each), so that answers from outside (the game server) arrive as they would.
using System;
using System.Globalization;
using System.Threading;
using QuateVia;
using TMPro;
using UnityEngine;

namespace QuateViaHost
{
    public static class Program
    {
        private const float FrameSeconds = 1f / 60f;

        public static int Main(string[] args)
        {
            // A name that is not a GameID member throws here, before the game is created; only
            // commands inside the loop are caught.
            GameID gameID = args.Length > 0 ? (GameID)Enum.Parse(typeof(GameID), args[0]) : GameID.EkapeliAlku;
            SceneName firstModule = args.Length > 1 ? (SceneName)Enum.Parse(typeof(SceneName), args[1]) : SceneName.PlayerSelection;

            Scenes.Register();
            Ekapeli game = Start(gameID, firstModule);
            Watcher watcher = new Watcher();
            // Two frames run before the first line is printed, so it reports the scene as it
            // stands after them.
            Frames(2, watcher);
            Console.WriteLine("host: " + game.CurrentSceneName + " started for " + LaunchConfig.Instance.GameName + "; commands: frames N, click NAME, type NAME TEXT, key KEYCODE, mouse X Y [down|up], pause on|off, quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces give no empty words, so a blank or all-space line is skipped.
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                try
                {
                    if (!Run(words, watcher)) break;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("host: cannot read '" + line + "': " + e.Message);
                }
            }
            // This is reached on "quit" and also when the input ends.
            Host.Quit();
            Console.WriteLine("host: quit");
            return 0;
        }

        /// <summary>
        /// Creates the game object with its serialized fields set, as the startup scene would hold it.
        /// </summary>
        public static Ekapeli Start(GameID gameID, SceneName firstModule)
        {
            GameObject gameObject = new GameObject("Ekapeli");
            // The object is kept inactive while the fields are set, so Ekapeli's Awake and
            // OnEnable run only on activation and already see gameID and firstModule.
            gameObject.SetActive(false);
            Ekapeli game = gameObject.AddComponent<Ekapeli>();
            game.gameID = gameID;
            game.firstModule = firstModule;
            gameObject.SetActive(true);
            return game;
        }

        private static bool Run(string[] words, Watcher watcher)
        {
            switch (words[0])
            {
                case "frames":
                    Frames(int.Parse(words[1], CultureInfo.InvariantCulture), watcher);
                    return true;
                case "mouse":
                    Host.MouseMove(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                    // With no fourth word the command only moves the pointer; any word other than
                    // "down" releases the button.
                    if (words.Length > 3) Host.MouseButton(0, words[3] == "down");
                    Frames(1, watcher);
                    return true;
                case "click":
                    Click(string.Join(" ", words, 1, words.Length - 1), watcher);
                    return true;
                case "type":
                    // The text after the name is joined with single spaces, so runs of spaces
                    // collapse. The two characters \b become a backspace.
                    Type(words[1], string.Join(" ", words, 2, words.Length - 2).Replace("\\b", "\b"), watcher);
                    return true;
                case "key":
                    // The key name is matched ignoring case. Press and release get a frame each,
                    // so a key-down and a key-up can each be seen in a frame of its own.
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Host.Key(key, true);
                    Frames(1, watcher);
                    Host.Key(key, false);
                    Frames(1, watcher);
                    return true;
                case "pause":
                    Host.Pause(words[1] == "on");
                    Frames(1, watcher);
                    return true;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("host: unknown command " + words[0]);
                    return true;
            }
        }

        /// <summary>
        /// Moves the pointer onto the object (its rect on screen for UI, else where the main camera shows it), presses and releases.
        /// </summary>
        private static void Click(string name, Watcher watcher)
        {
            GameObject target = GameObject.Find(name);
            if (target == null)
            {
                Console.WriteLine("host: no object named " + name);
                return;
            }
            // A UI object's position is used as a screen point directly. Any other object goes
            // through Camera.main, which must exist.
            Vector3 screen = target.transform is RectTransform ? target.transform.position : Camera.main.WorldToScreenPoint(target.transform.position);
            Host.MouseMove(screen.x, screen.y);
            // Move, press and release each get their own frame, so the game sees them as three
            // separate steps.
            Frames(1, watcher);
            Host.MouseButton(0, true);
            Frames(1, watcher);
            Host.MouseButton(0, false);
            Frames(1, watcher);
        }

        /// <summary>
        /// Clicks the input field to focus it unless it has the focus, then types the text into it (\b: backspace).
        /// </summary>
        private static void Type(string name, string text, Watcher watcher)
        {
            GameObject target = GameObject.Find(name);
            TMP_InputField field = target == null ? null : target.GetComponent<TMP_InputField>();
            if (field == null)
            {
                Console.WriteLine("host: no input field named " + name);
                return;
            }
            if (!field.isFocused) Click(name, watcher);
            Host.Type(text);
            Frames(1, watcher);
            Console.WriteLine("host: " + name + " reads '" + field.text + "'");
        }

        private static void Frames(int count, Watcher watcher)
        {
            for (int i = 0; i < count; i++)
            {
                // This sleeps 16 ms (1000/60 truncated), while the game is advanced a full 1/60 s.
                Thread.Sleep((int)(FrameSeconds * 1000f));
                Host.Frame(FrameSeconds);
                watcher.Report();
            }
        }
    }
}
