/*
 * Stand-in for the loaded casino game and its Mirror session: the casino floor, the day (its
 * settings asset and timer), the shared money, the run upgrades, three tables (one roulette), the
 * item catalog and the network prefabs the shop does not list, the cosmetics, and another player.
 * The session starts on the first frame, after the plugin has loaded (unless one runs), as the
 * host (server and client at once); StartMirrorClient makes this game a client of a stand-in host
 * in this process instead. Each session spawns the local player (controller, inventory, profile,
 * buffs, voice, cosmetics) and calls what the game calls: the generated InitReadWriters, the
 * network manager's OnStart* (OnStop* when it ends) and the player controller's OnStartClient.
 */
using Mirror;
using UnityEngine;

namespace StandIn;

public static partial class World
{
    public const ulong MirrorSteamId = 76561190000000001;

    public static GameBase[] Tables { get; private set; }

    /// <summary>The connection of the other player of the session.</summary>
    public static NetworkConnectionToClient OtherPlayer { get; private set; }

    private static PlayerSettings s_playerSettings;
    private static GameObject s_otherPlayer;

    private static List<UnityEngine.Object> s_mirrorObjects = new();

    /// <summary>Loads the casino game afresh: a running session ends, and the objects of the last load go.</summary>
    public static void LoadMirror()
    {
        if (NetworkClient.active) StopMirrorSession();
        foreach (UnityEngine.Object o in s_mirrorObjects) UnityEngine.Object.Destroy(o);
        int first = UnityEngine.Object.Live.Count;
        Resources.prefabs["GameSettings"] = new GameSettings { dayDuration = 600f };
        GameManager.Instance = new GameObject("GameManager").AddComponent<GameManager>();
        GameManager.Instance.Network_timer = 400f;
        MoneyManager.Instance = new GameObject("MoneyManager").AddComponent<MoneyManager>();
        MoneyManager.Instance.balance = (BigNumber)1000;
        MoneyManager.Instance.ticketBalance = 5;
        MoneyManager.Instance.defaultBalance = (BigNumber)250;
        MoneyManager.Instance.defaultTicketBalance = 3;
        UpgradeManager.Instance = new GameObject("UpgradeManager").AddComponent<UpgradeManager>();
        PlayerUpgradeData.RunStart.Clear();
        foreach (PlayerUpgradeType type in Enum.GetValues<PlayerUpgradeType>()) PlayerUpgradeData.RunStart[type] = 0f;
        PlayerUpgradeData.RunStart[PlayerUpgradeType.GamblersConfidence] = 0.5f;

        Tables = [Table<GameBase>("Blackjack", 10, 500, 0.4f), Table<GameBase>("Slots", 5, 200, 0.8f), Table<Roulette>("Roulette", 10, 1000, 0.5f)];
        var roulette = (Roulette)Tables[2];
        roulette.buttons = [new GameObject("Red").AddComponent<RouletteButton>(), new GameObject("Black").AddComponent<RouletteButton>()];

        var catalog = new SpawnableSettings();
        Resources.prefabs["SpawnableSettings"] = catalog;
        Row<GachaSphere>(catalog, 1, "Cosmetic Item");
        Row<Bat>(catalog, 2, "Bat");
        Row<Drink>(catalog, 3, "Drink");
        Row<Microphone>(catalog, 4, "Microphone");
        Row<ImmunityCross>(catalog, 10, "Immunity Cross");
        Row<DevilsReel>(catalog, 12, "Devil's Reel");
        Row<GoldenChip>(catalog, 17, "Golden Chip");
        Row<Coordinator>(catalog, 20, "Coordinator Camera");
        Row<TimeMachine>(catalog, 21, "Time Machine");
        Row<Taser>(catalog, 22, "Taser");
        Row<QuotaGun>(catalog, 23, "Quota Gun");
        Row<MysteryBox>(catalog, 24, "Mystery Box");
        Row<Upgrade>(catalog, 30, "Stakeholder Upgrade");
        Row<Upgrade>(catalog, 31, "Insurance Upgrade");
        Row<Upgrade>(catalog, 32, "Bonus Draw Upgrade");
        Row<Upgrade>(catalog, 33, "Gamblers Confidence Upgrade");
        Row<VoiceManipulatorItem>(catalog, 35, "Voice Manipulator");
        Row<AngelsReel>(catalog, 39, "Angel's Reel");

        var manager = new GameObject("NetworkManager").AddComponent<CustomNetworkManager>();
        Mirror.NetworkManager.singleton = manager;
        manager.spawnPrefabs = [CasinoPrefab<SleddingFrog>("Sledding Frog"), CasinoPrefab<Plush>("BingBong Plush"), CasinoPrefab<Bongo>("Bongo"), CasinoPrefab<Dice>("Dice"), CasinoPrefab<ChessPiece>("Chess Piece")];
        new GameObject("Basketball Scoreboard").AddComponent<BasketballScoreboard>().basketballPrefab = CasinoPrefab<Basketball>("Basketball").GetComponent<Basketball>();
        new GameObject("Debt Bag Machine").AddComponent<DebtBagMachine>().debtBagPrefab = CasinoPrefab<DebtBag>("Debt Bag").GetComponent<DebtBag>();

        CosmeticDataManager.Cosmetics.Clear();
        CosmeticDataManager.Cosmetics[1] = CosmeticType.Hat;
        CosmeticDataManager.Cosmetics[2] = CosmeticType.Hat;
        CosmeticDataManager.Cosmetics[3] = CosmeticType.Face;
        CosmeticDataManager.Cosmetics[4] = CosmeticType.Body;

        var floor = new GameObject("Casino floor").AddComponent<Collider>();
        floor.transform.position = new Vector3(500, -0.5f, 500);
        floor.size = new Vector3(40, 1, 40);
        s_playerSettings = new PlayerSettings { name = "PlayerSettings", maxSpeed = 5f, sprintMaxSpeed = 8f, crouchMaxSpeed = 2.5f, rollMaxSpeed = 10f, acceleration = 20f, rollAcceleration = 30f };
        s_otherPlayer = new GameObject("Other player");
        s_otherPlayer.AddComponent<NetworkIdentity>().netId = 2;
        s_otherPlayer.AddComponent<PlayerProfile>().steamId = MirrorSteamId + 1;
        s_otherPlayer.AddComponent<PlayerBuff>();
        new GameObject("Mirror session").AddComponent<MirrorSession>();
        s_mirrorObjects = UnityEngine.Object.Live.Skip(first).ToList();
    }

    private static T Table<T>(string name, long minBet, long maxBet, float estimatedValue) where T : GameBase, new()
    {
        var table = new GameObject(name).AddComponent<T>();
        table.Keypad = table.gameObject.AddComponent<Keypad>();
        table.MinBet = (BigNumber)minBet;
        table.MaxBet = (BigNumber)maxBet;
        table.estimatedValue = estimatedValue;
        return table;
    }

    /// <summary>A networked item prefab (an asset, in no scene).</summary>
    private static GameObject CasinoPrefab<T>(string name) where T : Item, new()
    {
        var prefab = new GameObject(name) { asset = true };
        prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<T>();
        prefab.AddComponent<Rigidbody>().linearVelocity = Vector3.up;
        return prefab;
    }

    private static void Row<T>(SpawnableSettings catalog, int id, string name) where T : Item, new() =>
        catalog.spawnables.Add(new SpawnableSO { spawnableID = id, spawnableName = name, prefab = CasinoPrefab<T>(name) });

    /// <summary>The local player of the session, as Mirror spawns it for this game's connection.</summary>
    private static NetworkIdentity SpawnLocalPlayer()
    {
        var player = new GameObject("Player");
        player.transform.position = new Vector3(500, 0, 500);
        var identity = player.AddComponent<NetworkIdentity>();
        identity.netId = 1;
        identity.isLocalPlayer = true;
        var controller = player.AddComponent<PlayerController>();
        controller.settings = s_playerSettings;
        controller.head = new GameObject("Head");
        controller.head.transform.SetParent(player.transform);
        controller.head.transform.position = new Vector3(0, 1.6f, 0);
        player.AddComponent<PlayerInventory>();
        player.AddComponent<PlayerProfile>().steamId = MirrorSteamId;
        player.AddComponent<PlayerBuff>();
        player.AddComponent<PlayerVoiceFX>();
        var customization = player.AddComponent<PlayerCustomization>();
        customization.worn.AddRange([1, 3]);
        return identity;
    }

    /// <summary>This game hosts the session: server and client at once, with the other player connected.</summary>
    public static void StartMirrorHost()
    {
        NetworkIdentity me = SpawnLocalPlayer();
        NetworkClient.HostLink = null;
        NetworkServer.localConnection = new NetworkConnectionToClient(0) { identity = me };
        me.connectionToClient = NetworkServer.localConnection;
        OtherPlayer = new NetworkConnectionToClient(1) { identity = s_otherPlayer.GetComponent<NetworkIdentity>() };
        NetworkServer.connections.Clear();
        NetworkServer.connections[0] = NetworkServer.localConnection;
        NetworkServer.connections[1] = OtherPlayer;
        NetworkServer.active = true;
        StartMirrorClientSide(me);
        Mirror.NetworkManager.singleton.OnStartServer();
        Mirror.NetworkManager.singleton.OnStartClient();
        Mirror.NetworkManager.singleton.OnClientConnect();
        me.GetComponent<PlayerController>().OnStartClient();
    }

    /// <summary>This game is a client of the other player's host, which runs in this process.</summary>
    public static void StartMirrorClient()
    {
        NetworkIdentity me = SpawnLocalPlayer();
        NetworkServer.localConnection = null;
        OtherPlayer = new NetworkConnectionToClient(0) { identity = s_otherPlayer.GetComponent<NetworkIdentity>() };
        NetworkClient.HostLink = new NetworkConnectionToClient(1) { identity = me };
        NetworkServer.connections.Clear();
        NetworkServer.connections[0] = OtherPlayer;
        NetworkServer.connections[1] = NetworkClient.HostLink;
        StartMirrorClientSide(me);
        NetworkServer.active = true;
        Mirror.NetworkManager.singleton.OnStartServer();
        NetworkServer.active = false;
        Mirror.NetworkManager.singleton.OnStartClient();
        Mirror.NetworkManager.singleton.OnClientConnect();
        me.GetComponent<PlayerController>().OnStartClient();
    }

    private static void StartMirrorClientSide(NetworkIdentity me)
    {
        GeneratedNetworkCode.InitReadWriters();
        NetworkClient.active = true;
        NetworkClient.isConnected = true;
        NetworkClient.connection = new NetworkConnectionToServer();
        NetworkClient.localPlayer = me;
    }

    /// <summary>The session ends: the client and the server stop, and the local player goes.</summary>
    public static void StopMirrorSession()
    {
        Mirror.NetworkManager.singleton.OnStopClient();
        NetworkServer.active = true;
        Mirror.NetworkManager.singleton.OnStopServer();
        NetworkServer.active = false;
        NetworkClient.active = false;
        NetworkClient.isConnected = false;
        NetworkClient.connection = null;
        NetworkClient.HostLink = null;
        NetworkServer.localConnection = null;
        NetworkServer.connections.Clear();
        if (NetworkClient.localPlayer != null) UnityEngine.Object.Destroy(NetworkClient.localPlayer.gameObject);
        NetworkClient.localPlayer = null;
    }

    /// <summary>
    /// Starts the hosted session on the first frame, once the plugin has loaded. What the start
    /// throws is logged and the game goes on, as the engine does with a behaviour's Start (a start
    /// of another game that patches this family's hooks in has no mod instance for them).
    /// </summary>
    private sealed class MirrorSession : MonoBehaviour
    {
        private void Start()
        {
            try
            {
                if (!NetworkClient.active) StartMirrorHost();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
