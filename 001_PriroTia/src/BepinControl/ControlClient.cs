using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace BepinControl
{
    //the client directly communicates with PriroTia
    public class ControlClient
    {
        //address and port to use when connecting to PriroTia
        public static readonly string CV_HOST = "127.0.0.1";
        public static readonly int CV_PORT = 51337;

        private static readonly string[] CommonMetadata = { "health" };

        //list of effect functions to use
        public static readonly Dictionary<string, EffectDelegate> Delegate = new Dictionary<string, EffectDelegate>()
        {
                {"fullhealth", EffectDelegates.FullHealth},
                {"lowhealth", EffectDelegates.LowHealth},
                {"invincibility", EffectDelegates.Invincibility},
                {"ohko", EffectDelegates.OHKO},
                {"hitplayer", EffectDelegates.HitPlayer},
                {"killplayer", EffectDelegates.KillPlayer},
                {"infinitestamina", EffectDelegates.InfiniteStamina},
                {"nostamina", EffectDelegates.NoStamina},
                {"giantplayer", EffectDelegates.GiantPlayer},
                {"tinyplayer", EffectDelegates.TinyPlayer},
                {"fastplayer", EffectDelegates.FastPlayer},
                {"slowplayer", EffectDelegates.SlowPlayer},
                {"skiptoday", EffectDelegates.SkipToDay},
                {"skiptonight", EffectDelegates.SkipToNight},
                {"skiptoday_proxy", EffectDelegates.SkipToDay},
                {"skiptonight_proxy", EffectDelegates.SkipToNight},
                {"killenemy", EffectDelegates.KillNearbyEnemy},
                {"killallenemies", EffectDelegates.KillAllEnemies},
                {"fastenemies", EffectDelegates.FastEnemies},
                {"slowenemies", EffectDelegates.SlowEnemies},
                {"giantenemies", EffectDelegates.GiantEnemies},
                {"tinyenemies", EffectDelegates.TinyEnemies},
                {"givefoodeffect", EffectDelegates.GiveFoodEffect},
                {"removefoodeffect", EffectDelegates.RemoveFoodEffect},
                {"removeallfoodeffects", EffectDelegates.RemoveAllFoodEffects},
                {"addstatus_wet", EffectDelegates.AddStatus},
                {"addstatus_poison", EffectDelegates.AddStatus},
                {"addstatus_rested", EffectDelegates.AddStatus},
                {"removestatus_wet", EffectDelegates.RemoveStatus},
                {"removestatus_poison", EffectDelegates.RemoveStatus},
                {"removestatus_rested", EffectDelegates.RemoveStatus},
                {"spawn_Greyling", EffectDelegates.Spawn},
                {"spawn_Greydwarf", EffectDelegates.Spawn},
                {"spawn_Skeleton", EffectDelegates.Spawn},
                {"spawn_Surtling", EffectDelegates.Spawn},
                {"spawn_Bat", EffectDelegates.Spawn},
                {"spawn_Draugr", EffectDelegates.Spawn},
                {"spawn_Troll", EffectDelegates.Spawn},
                {"spawn_Abomination", EffectDelegates.Spawn},
                {"spawn_StoneGolem", EffectDelegates.Spawn},
                {"spawn_Fish", EffectDelegates.Spawn},
                {"spawn_Boar", EffectDelegates.Spawn},
                {"spawn_Hare", EffectDelegates.Spawn},
                {"spawn_Deer", EffectDelegates.Spawn},
                {"spawn_Wolf", EffectDelegates.Spawn},
                {"spawn_Lox", EffectDelegates.Spawn},
                {"give_wood", EffectDelegates.GiveItems},
                {"give_stone", EffectDelegates.GiveItems},
                {"give_ore", EffectDelegates.GiveItems},
                {"give_food", EffectDelegates.GiveItems},
                {"give_mead", EffectDelegates.GiveItems},
                {"give_supplies", EffectDelegates.GiveItems},
                {"give_metal", EffectDelegates.GiveItems},
                {"give_seeds", EffectDelegates.GiveItems},
                {"give_arrows", EffectDelegates.GiveItems},
                {"give_valuables", EffectDelegates.GiveItems},
                {"give_hides", EffectDelegates.GiveItems},
                {"give_potions", EffectDelegates.GiveItems},
                {"give_crafting", EffectDelegates.GiveItems},
                {"raiseskills", EffectDelegates.RaiseSkills},
                {"lowerskills", EffectDelegates.LowerSkills},
                {"dropcurrentweapon", EffectDelegates.DropCurrentWeapon},
                {"tpplayertorandom", EffectDelegates.TPPlayerToRandom},
                {"tprandomtoplayer", EffectDelegates.TPRandomToPlayer},
        };

        //client instance
        public static readonly ControlClient Instance = new ControlClient();

        //interface for prirotia

        public static readonly int RECV_BUF = 4096;
        //how long to wait in microseconds for pending data when receiving requests
        public static readonly int RECV_TIME = 5000000; //5 seconds

        //reusable keep alive response
        private static readonly ConnectorLib.JSON.EmptyResponse KEEPALIVE = new ConnectorLib.JSON.EmptyResponse { type = ConnectorLib.JSON.ResponseType.KeepAlive };

        /// <summary>
        /// Tracks whether the last timer tick was spent paused, so that resuming calls unPause
        /// exactly once.
        /// </summary>
        private bool paused;

        /// <summary>
        /// Built once from CV_HOST and CV_PORT; every reconnect attempt reuses it.
        /// </summary>
        private System.Net.IPEndPoint Endpoint { get; }  //PriroTia server address and port
        private Queue<ConnectorLib.JSON.SimpleJSONRequest> Requests { get; }  //incoming requests

        /// <summary>
        /// Stop clears this flag; the network, client and request loops, plus Receive, check it and
        /// exit on their next pass.
        /// </summary>
        private bool Running { get; set; }  //is the client intended to run? use for stopping child threads

        public static Socket Socket { get; set; } = null;  //socket object used to connect to PriroTia
        public static bool connected => Socket?.Connected ?? false;
        /// <summary>Players in the session; the effects that reach others check it.</summary>
        public static int playerCount => GameDirector.instance?.PlayerList.Count ?? 0;
        public static readonly object SocketSendLock = new object();

        /// <summary>
        /// Rewritten by every timeUpdate tick; it reflects only the most recent readiness check.
        /// </summary>
        public bool inGame = true;

        public ControlClient()
        {
            Endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(CV_HOST), CV_PORT);

            Requests = new Queue<ConnectorLib.JSON.SimpleJSONRequest>();

            Running = true;
            // Socket is static, so creating the instance also resets any socket left from before.
            Socket = null;
        }

        public bool isReady()
        {
            bool defaultReady = true;
            // Any exception, such as a missing local player before the world loads, counts as not
            // ready.
            try
            {
                if (!Game.instance)
                {
                    defaultReady = false;
                }
                if (Game.IsPaused())
                {
                    defaultReady = false;
                }
                // Player.m_localPlayer is read without a null check, so before a player exists
                // this line throws and the catch returns false.
                if (Player.m_localPlayer.InCutscene())
                {
                    defaultReady = false;
                }
                if (Player.m_localPlayer.GetHealthPercentage() == 0f)
                {
                    defaultReady = false;
                }
            }
            catch
            {
                return false;
            }
            return defaultReady;
        }

        public bool HideEffect(string code)
        {
            return Send(new ConnectorLib.JSON.EffectUpdate(code, ConnectorLib.JSON.EffectStatus.NotVisible));
        }

        public bool ShowEffect(string code)
        {
            return Send(new ConnectorLib.JSON.EffectUpdate(code, ConnectorLib.JSON.EffectStatus.Visible));
        }

        public bool DisableEffect(string code)
        {
            return Send(new ConnectorLib.JSON.EffectUpdate(code, ConnectorLib.JSON.EffectStatus.NotSelectable));
        }

        public bool EnableEffect(string code)
        {
            return Send(new ConnectorLib.JSON.EffectUpdate(code, ConnectorLib.JSON.EffectStatus.Selectable));
        }

        public static void EnableAllEffects()
        {
            foreach (string code in Delegate.Keys) Instance.EnableEffect(code);
        }

        private void ClientLoop()
        {
            //inform player that the client has connected to PriroTia
            Mod.mls.LogInfo("Connected to PriroTia");
            receivedRest = "";
            UpdateGameState(true);

            // The timer fires every 200 ms on a thread-pool thread, and timeUpdate hands the same
            // 200 ms to TimedThread, so the interval and the amounts passed there must stay equal.
            // It ends with this connection, so a reconnect does not leave two timers ticking.
            using var timer = new Timer(timeUpdate, null, 0, 200);

            try
            {
                //listen for any new requests
                while (Running)
                {
                    //receive and handle requests
                    var request = Receive(this, Socket);

                    //check for keep alive
                    if (request == null || request.IsKeepAlive == true)
                    {
                        // Keep-alives and unparsable messages are dropped here so that only real
                        // requests reach the queue.
                        Thread.Sleep(0);
                        continue;
                    }

                    //add request to queue
                    lock (Requests)
                    {
                        Requests.Enqueue(request);
                    }
                }
            }
            catch (System.Exception e)
            {
                Mod.mls.LogInfo("Disconnected from PriroTia");

                //clean-up on aisle socket!
                Socket?.Close();
            }

        }

        /// <summary>
        /// What arrived after the end of the last message returned; the next Receive starts there.
        /// </summary>
        private string receivedRest = "";

        public ConnectorLib.JSON.SimpleJSONRequest Receive(ControlClient client, Socket socket)
        {
            byte[] buffer = new byte[RECV_BUF];
            string requestStr = receivedRest;
            int msgLength = 0;

            // The loop keeps reading until a whole message, ended by a zero byte, has arrived.
            while (requestStr.IndexOf('\0') < 0)
            {
                //prepare to exit if client is stopped
                if (!client.IsRunning())
                    return null;

                //wait for pending data
                if (socket.Poll(RECV_TIME, SelectMode.SelectRead))
                {
                    //read pending data
                    msgLength = socket.Receive(buffer);

                    //nothing to read from a readable socket: the app closed the connection
                    if (msgLength <= 0)
                        throw new SocketException((int)SocketError.ConnectionReset);

                    //add data to request string
                    requestStr += System.Text.Encoding.ASCII.GetString(buffer, 0, msgLength);
                }
                else
                {
                    //nothing pending, respond with "keep alive" to keep client alive
                    KeepAlive();
                }
            }

            // Messages sent together arrive in one read: the first is parsed, the rest kept.
            int end = requestStr.IndexOf('\0');
            receivedRest = requestStr.Substring(end + 1);
            return ConnectorLib.JSON.SimpleJSONRequest.Parse(requestStr.Substring(0, end));
        }

        /// <summary>
        /// Sends a 'keep alive' to PriroTia
        /// </summary>
        /// <returns>
        /// True if the socket is open and data was sent successfully, false otherwise
        /// </returns>
        public bool KeepAlive()
        {
            return Send(KEEPALIVE);
        }

        /// <summary>
        /// Send a response to PriroTia
        /// </summary>
        /// <returns>
        /// True if the socket is open and data was sent successfully, false otherwise
        /// </returns>
        public bool Send(ConnectorLib.JSON.SimpleJSONResponse message)
        {
            // A local copy keeps the check and the send on the same socket, since NetworkLoop can
            // replace or close the static Socket from another thread.
            Socket socket = Socket;
            if (socket == null || !socket.Connected)
                return false;

            var responseStr = JsonConvert.SerializeObject(message);
            var responseRaw = System.Text.Encoding.ASCII.GetBytes(responseStr);
            // Every outgoing message ends in one zero byte, the same terminator Receive looks for
            // on incoming data.
            var response = new byte[responseRaw.Length + 1];  //add 1 byte for null terminator

            System.Buffer.BlockCopy(responseRaw, 0, response, 0, responseRaw.Length);
            response[responseRaw.Length] = 0;  //add null terminator

            try
            {
                // A short send counts as failure, just like a socket error or a disposed socket.
                lock (SocketSendLock) return socket.Send(response) == response.Length;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
            catch (System.ObjectDisposedException)
            {
                return false;
            }
        }

        public void timeUpdate(object state)
        {
            inGame = true;
            //inform prirotia of current game status, and add time if paused
            if (!isReady())
            {
                inGame = false;
            }
            // While the game is not ready, each tick adds 200 ms to the timed effects instead of
            // counting down, which holds their remaining time until play resumes.
            if (!inGame)
            {
                TimedThread.addTime(200);
                paused = true;
            }
            else if (paused)
            {
                paused = false;
                TimedThread.unPause();
                TimedThread.tickTime(200);
            }
            else
            {
                TimedThread.tickTime(200);
            }
        }

        public bool IsRunning()
        {
            return Running;
        }

        public void NetworkLoop()
        {
            // Invariant culture keeps number and date formatting in serialized messages the same
            // whatever the player's locale is.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            bool connectionWarned = false;

            while (Running)
            {
                if (!connectionWarned)
                    Mod.mls.LogInfo("Attempting to connect to PriroTia");

                try
                {
                    //create socket instance
                    Socket = new Socket(Endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                    //attempt to connect to PriroTia with a 10 second timeout
                    var result = Socket.BeginConnect(Endpoint, null, null);
                    // Waits up to 10 seconds for the connect to finish, and also checks Connected,
                    // because the wait can end on a failed attempt.
                    if (result.AsyncWaitHandle.WaitOne(10000, true) && Socket.Connected)
                    {
                        // Clearing the warning flag lets the next disconnect log the retry
                        // messages once more.
                        connectionWarned = false;
                        // ClientLoop blocks until the connection ends, so retrying only resumes
                        // after a disconnect.
                        ClientLoop();
                    }
                    else if (!connectionWarned)
                    {
                        // Only the first failed attempt in a run of failures is logged, so a
                        // missing desktop app does not flood the log every 10 seconds.
                        connectionWarned = true;
                        Mod.mls.LogInfo("PriroTia desktop app not running; will keep retrying quietly. This is expected when playing on a PriroTia server.");
                    }

                    //clean-up
                    Socket.Close();
                }
                catch (System.Exception e)
                {
                    if (!connectionWarned)
                    {
                        connectionWarned = true;
                        Mod.mls.LogInfo($"Could not reach the PriroTia desktop app ({e.GetType().Name}); will keep retrying quietly.");
                    }
                }

                //wait 10 seconds before attempting to reconnect
                Thread.Sleep(10000);
            }
        }

        private float _game_status_update_timer = 0f;
        private const float GAME_STATUS_UPDATE_INTERVAL = 1f;
        private ConnectorLib.JSON.GameState? _last_game_state = null;

        /// <summary>
        /// Runs once per physics step; fixedDeltaTime adds up to roughly one second between state
        /// checks, and UpdateGameState only sends when the state has changed.
        /// </summary>
        public void FixedUpdate()
        {
            this._game_status_update_timer += UnityEngine.Time.fixedDeltaTime;
            if (this._game_status_update_timer >= ControlClient.GAME_STATUS_UPDATE_INTERVAL)
            {
                this.UpdateGameState();
                // The timer resets to zero instead of subtracting the interval, so any overshoot
                // past one second is dropped.
                this._game_status_update_timer = 0;
            }
        }

        public void RequestLoop()
        {
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            while (Running)
            {
                try
                {
                    //read first request in queue
                    ConnectorLib.JSON.SimpleJSONRequest top;
                    lock (Requests)
                    {
                        // Continuing with an empty queue skips straight to the next while check,
                        // so this thread spins on the lock until a request arrives.
                        if (Requests.Count == 0)
                            continue;

                        top = Requests.Dequeue();
                    }

                    if (top is ConnectorLib.JSON.EffectRequest request)
                    {
                        var code = request.code;
                        try
                        {
                            ConnectorLib.JSON.EffectResponse response;

                            // A missing code is answered as unavailable whether or not the game is
                            // ready; for a valid code, a game that is not ready gets Retry so the
                            // request can be sent again later.
                            if (code == null) response = new ConnectorLib.JSON.EffectResponse(request.ID, ConnectorLib.JSON.EffectStatus.Unavailable, "No effect code was sent.");
                            else if (isReady())
                            {
                                if (Delegate.TryGetValue(code, out var effect))
                                {
                                    response = effect(this, request);
                                }
                                else
                                {
                                    response = new ConnectorLib.JSON.EffectResponse(request.ID, ConnectorLib.JSON.EffectStatus.Unavailable, "Unknown effect code: " + code);
                                }
                            }
                            else
                            {
                                response = new ConnectorLib.JSON.EffectResponse(request.ID, ConnectorLib.JSON.EffectStatus.Retry);
                            }

                            // A delegate may return null; in that case nothing is sent from here.
                            if (response != null) Send(response);
                        }
                        catch (System.Collections.Generic.KeyNotFoundException e)
                        {
                            // A KeyNotFoundException thrown inside an effect delegate is reported
                            // back as a request error for that code rather than reaching the outer
                            // handler.
                            var response = new ConnectorLib.JSON.EffectResponse(request.ID, ConnectorLib.JSON.EffectStatus.Unavailable, "Request error for '" + code + "'");
                            Send(response);
                        }
                    }
                    else
                    {
                        switch (top.type)
                        {
                            case ConnectorLib.JSON.RequestType.GameUpdate:
                                // A GameUpdate request forces the current state out even if it
                                // matches the last one sent.
                                this.UpdateGameState(true);  // force an update
                                break;
                            default:
                                //unknown request type, ignore
                                break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Mod.mls.LogInfo("Disconnected from PriroTia");

                    //clean-up on aisle socket!
                    Socket?.Close();
                }
            }
        }

        public void Stop()
        {
            Running = false;
        }

        #region Miscellaneous

        /// <summary>
        /// Sends an updated game status to PriroTia if the status has changed
        /// </summary>
        /// <returns>success of sending effect over socket, if sent</returns>
        private bool UpdateGameState(bool force = false)
        {
            if (Socket == null || !Socket.Connected)
                return false;

            // The checks run in order of priority: no game instance is reported as WrongMode
            // before any paused check, and Ready is only sent when neither applies.
            if (!Game.instance)
                return UpdateGameState(ConnectorLib.JSON.GameState.WrongMode, force);

            if (Game.IsPaused())
                return UpdateGameState(ConnectorLib.JSON.GameState.Paused, force);

            return UpdateGameState(ConnectorLib.JSON.GameState.Ready, force);
        }

        /// <summary>
        /// Sends an updated game status to PriroTia if the status has changed
        /// </summary>
        /// <returns>success of sending effect over socket, if sent</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool UpdateGameState(ConnectorLib.JSON.GameState newState, bool force) => this.UpdateGameState(newState, null, force);

        /// <summary>
        /// Sends an updated game status to PriroTia if the status has changed
        /// </summary>
        /// <returns>success of sending effect over socket, if sent</returns>
        private bool UpdateGameState(ConnectorLib.JSON.GameState newState, string message = null, bool force = false)
        {
            // The last state is recorded before sending, so if the send fails the same state is
            // not sent again until it changes or an update is forced.
            if (force || this._last_game_state != newState)
            {
                this._last_game_state = newState;
                return Send(new ConnectorLib.JSON.GameUpdate(newState, message));
            }
            // An unchanged state counts as success even though nothing was sent.
            return true;
        }

        #endregion
    }
}
