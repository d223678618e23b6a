/*
 * The host's part and no more: loads the stand-in game world, builds the named plugin class the
 * way its loader does, and runs the stand-in engine's frame loop (about 60 frames a second) until
 * standard input closes; then the game quits (OnApplicationQuit).
 *   dotnet run --project example -- PriroTiaMod   (or CCMod, Main, KMod; then --port N if the app
 *   stand-in listens on another port)
 */
string start = args.FirstOrDefault() ?? "PriroTiaMod";
// `--port N`: the app stand-in listens on another port (the PriroTiaMod and KMod starts follow it).
if (Array.IndexOf(args, "--port") is int portAt and >= 0) PriroTia.NetworkClient.CV_PORT = int.Parse(args[portAt + 1]);

StandIn.World.Load();
switch (start)
{
    case "PriroTiaMod":
        // BepInEx: the plugin is constructed, then Load.
        new PriroTia.PriroTiaMod().Load();
        break;
    case "CCMod":
        // BepInEx 5: the plugin is added as a component, so Awake now and Update each frame.
        new UnityEngine.GameObject("BepInEx_Manager").AddComponent<AngerFootPriroTia.CCMod>();
        break;
    case "Main":
        // RedLoader: the mod is constructed, its Harmony patches applied, then its start hooks.
        var main = new PriroTia.Main();
        if (main.HarmonyPatchAll) PatchMod(typeof(PriroTia.Main));
        main.Start();
        break;
    case "KMod":
        // KMod: the loader applies the mod assembly's Harmony patches; the game then sets up its
        // database once (the Init hook creates and loads the mod), calls Game.LateUpdate every
        // frame (the Update hook) and Game.OnApplicationQuit at the end (the Quit hook).
        KMod.Loader.LoadMod(typeof(PriroTia.PriroTiaMod).Assembly);
        Db.Get().Initialize();
        break;
    default:
        Console.Error.WriteLine($"unknown start '{start}'");
        return 1;
}

var typed = new System.Collections.Concurrent.ConcurrentQueue<string[]>();
bool open = true;
new Thread(() =>
{
    // Each line is typed into the game's terminal: a command and its parameters.
    for (string line; (line = Console.ReadLine()) != null;)
        if (line.Trim().Length > 0) typed.Enqueue(line.Trim().Split(' '));
    open = false;
}) { IsBackground = true }.Start();

while (open)
{
    if (typed.TryDequeue(out string[] words)) Terminal.instance?.ExecuteCommand(words[0], words[1..]);
    StandIn.Engine.RunFrame();
    Thread.Sleep(16);
}
// The game quits: every behaviour hears of it.
foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
    behaviour.GetType().GetMethod("OnApplicationQuit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(behaviour, null);
return 0;

// The loader patches the mod's own patch classes (here: those nested in the mod class).
static void PatchMod(Type mod)
{
    var harmony = new HarmonyLib.Harmony(mod.FullName);
    foreach (Type patch in mod.GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
        harmony.CreateClassProcessor(patch).Patch();
}
