/*
 * Talks to the game server over HTTP: each call is a JSON Message posted to the server address
 * plus the call name on a thread-pool task, and its result is queued and handed to the callback in
 * Update on the main thread. Calls given to QueueNetworkCall wait by priority and start one per
 * frame, only while no non-ping send is unanswered; the player-group methods send at once but
 * still hold that queue back. Each answer updates the connected flag, and a ping keeps it current
 * while an address is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.connection
{
    /// <summary>
    /// The game server's client: sends each call as JSON over POST to LaunchConfig's game server, one queued call at a
    /// time, runs its callback on the main thread and keeps the user's player groups as the server answered. It pings
    /// the server every few seconds to know whether the connection is available.
    /// The server is contacted only when the start names one in QUATEVIA_GAME_SERVER (e.g. http://127.0.0.1:5080);
    /// without it the connection is not available and nothing is sent.
    /// </summary>
    public class GameServer : Singleton<GameServer>
    {
        public const string ServerVariable = "QUATEVIA_GAME_SERVER";
        private const float ProbeInterval = 5f;

        /// <summary>
        /// Shared by all sends; a request past 10 s ends in TaskCanceledException, which counts as
        /// ConnectionFailed.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// Kept in descending priority, equal priorities in the order queued.
        /// </summary>
        private readonly List<KeyValuePair<Action, int>> queuedCalls = new List<KeyValuePair<Action, int>>();
        /// <summary>
        /// Filled on worker threads and emptied on the main thread, so callbacks and field changes
        /// happen in Update.
        /// </summary>
        private readonly ConcurrentQueue<Action> answers = new ConcurrentQueue<Action>();
        private bool serverSet;
        private bool connected;
        /// <summary>
        /// Sends other than pings still unanswered; queued calls start only at zero.
        /// </summary>
        private int callsRunning;
        private bool probing;
        /// <summary>
        /// Unscaled time of the next ping; starting at 0, the first ping goes out on the first
        /// Update.
        /// </summary>
        private float nextProbe;

        /// <summary>
        /// Property names are the JSON keys as written, since System.Text.Json uses them unchanged
        /// by default.
        /// </summary>
        private class Message
        {
            public string status { get; set; }
            public long id { get; set; }
            public string name { get; set; }
        }

        public static bool ConnectionAvailable
        {
            get { return instance != null && instance.connected; }
        }

        private void Awake()
        {
            instance = this;
            string address = Environment.GetEnvironmentVariable(ServerVariable);
            ServerSettings settings = LaunchConfig.Instance.GameServerSettings;
            // Without both, serverSet stays false: Send fails each call with ConnectionFailed and
            // no ping is sent.
            if (string.IsNullOrEmpty(address) || settings == null)
            {
                Debug.Log("No game server set (" + ServerVariable + "): player groups are not available");
                return;
            }
            Uri uri = new Uri(address);
            settings.ServerProtocol = uri.Scheme;
            settings.ServerName = uri.Host;
            settings.ServerPort = uri.Port;
            settings.ServerPath = uri.AbsolutePath.Trim('/');
            serverSet = true;
            Debug.Log("Game server " + settings.ServerURL);
        }

        /// <summary>
        /// Queues a call to run when the calls before it have been answered; a higher priority runs first.
        /// </summary>
        public void QueueNetworkCall(Action call, int priority)
        {
            // Inserts before the first lower priority: with [5,3,1], a new 3 goes at index 2,
            // after the existing 3.
            int index = queuedCalls.FindIndex(c => c.Value < priority);
            queuedCalls.Insert(index < 0 ? queuedCalls.Count : index, new KeyValuePair<Action, int>(call, priority));
        }

        public void AddPlayerGroup(string name, Action<GraphoStatusCode, string, long> callback)
        {
            Send("addPlayerGroup", new Message { name = name }, (status, answer) =>
            {
                if (status == GraphoStatusCode.OK)
                {
                    // The group the server made is added to the user's list before the callback
                    // runs.
                    UserHandler.Instance.CurrentUser.GetAllPlayerGroups().Add(new PlayerGroup { groupID = answer.id, groupName = answer.name });
                    callback(status, answer.name, answer.id);
                }
                else
                    callback(status, name, 0);
            });
        }

        public void RenamePlayerGroup(PlayerGroup group, string name, Action<GraphoStatusCode, PlayerGroup> callback)
        {
            Send("renamePlayerGroup", new Message { id = group.groupID, name = name }, (status, answer) =>
            {
                if (status == GraphoStatusCode.OK)
                    group.groupName = answer.name;
                callback(status, group);
            });
        }

        private void Update()
        {
            Action answer;
            // Answers run first so callsRunning has dropped for calls finished since the last
            // frame.
            while (answers.TryDequeue(out answer))
                answer();

            if (callsRunning == 0 && queuedCalls.Count > 0)
            {
                Action call = queuedCalls[0].Key;
                queuedCalls.RemoveAt(0);
                call();
            }

            // The next ping is timed from the reply, so pings never overlap and come 5 s after
            // each answer.
            if (serverSet && !probing && Time.unscaledTime >= nextProbe)
            {
                probing = true;
                Send("ping", new Message(), (status, reply) =>
                {
                    probing = false;
                    nextProbe = Time.unscaledTime + ProbeInterval;
                });
            }
        }

        /// <summary>
        /// Posts the message to the call's address; the answer (or why there is none) comes back in Update.
        /// </summary>
        private void Send(string call, Message message, Action<GraphoStatusCode, Message> answered)
        {
            // Still answered through the queue in a later Update; connected is left as it is.
            if (!serverSet)
            {
                answers.Enqueue(() => answered(GraphoStatusCode.ConnectionFailed, null));
                return;
            }
            string url = LaunchConfig.Instance.GameServerSettings.ServerURL.TrimEnd('/') + "/" + call;
            string body = JsonSerializer.Serialize(message);
            // Pings are not counted, so probing never holds back queued calls.
            bool queued = call != "ping";
            if (queued)
                callsRunning++;
            Task.Run(async () =>
            {
                GraphoStatusCode status;
                Message answer = null;
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
                    // A non-success HTTP status, a null body or a status string that is not a
                    // GraphoStatusCode name gives ServerError.
                    answer = response.IsSuccessStatusCode ? JsonSerializer.Deserialize<Message>(await response.Content.ReadAsStringAsync()) : null;
                    if (answer == null || !Enum.TryParse(answer.status, out status))
                        status = GraphoStatusCode.ServerError;
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    status = GraphoStatusCode.ConnectionFailed;
                }
                catch (JsonException)
                {
                    status = GraphoStatusCode.ServerError;
                }
                answers.Enqueue(() =>
                {
                    if (queued)
                        callsRunning--;
                    // Every outcome but ConnectionFailed, ServerError included, counts as having
                    // reached the server.
                    bool reached = status != GraphoStatusCode.ConnectionFailed;
                    if (reached != connected)
                        Debug.Log(reached ? "Game server reached" : "Game server not reached");
                    connected = reached;
                    answered(status, answer);
                });
            });
        }
    }
}
