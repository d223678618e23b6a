using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using PriroTia.Utilities;
using Last.UI;
using Last.UI.KeyInput;
using TwitchChatRole = PriroTia.Utilities.TwitchChat.RoleSetting;

namespace PriroTia.Harmony
{
    // Adds the mod's chat settings to the game's settings menu, in the game's own
    // item style.
    //
    // The mod's rows are cloned from one of the game's own booster rows, so they are
    // built with exactly the same construction code the game uses itself.  An entry
    // row, cloned from the game's booster selector row, sits straight after it; while
    // it has the focus the page shows the mod's rows and the page title reads
    // "PriroTia", otherwise the page shows the game's own rows.
    public static partial class ConfigMenuIntegration
    {
        private static readonly string[] ON_OFF = { "Off", "On" };
        /// <summary>
        /// This holds MAX_MESSAGES + 1 entries: index 0 is "Off", and index n means n messages. It
        /// is shared by every count row.
        /// </summary>
        private static readonly string[] COUNTS = BuildCounts();

        private sealed class Row
        {
            public ConfigCommandType Type;
            public string Label;
            public string Description;
            public string[] Options;
            public Func<int> Get;
            public Action<int> Set;
        }

        // Rows live far past the game's own enum so nothing it defines is mistaken for ours.
        private const int TYPE_BASE = 1000;
        private const int MAX_MESSAGES = 9;
        private const string ENTRY_NAME = "cc_menu_entry";
        private const string PAGE_TITLE = "PriroTia";
        private const string ENTRY_DESCRIPTION = "PriroTia settings: who in Twitch chat may talk through the enemies during Become the Boss battles.";

        /// <summary>
        /// Static initializers run in text order, and BuildRows reads ON_OFF and COUNTS, so this
        /// field must stay below both.
        /// </summary>
        private static readonly Row[] m_rows = BuildRows();

        // One pass per page.
        private static readonly HashSet<IntPtr> m_injected = new HashSet<IntPtr>();

        // One entry-row pass per page, kept apart from the row pass above.
        private static readonly HashSet<IntPtr> m_entryInjected = new HashSet<IntPtr>();

        // Error sites already reported, so a broken patch shows up once rather than
        // every frame.
        private static readonly HashSet<string> m_complained = new HashSet<string>();

        // The game's own rows of the page, hidden while the mod's rows are showing (IsHidden).
        private static readonly HashSet<IntPtr> m_boosterRows = new HashSet<IntPtr>();

        // The mod's rows, kept for the per-tick repair (see EnforceRows).
        private static readonly List<ConfigCommandController> m_labelled = new List<ConfigCommandController>();

        // The mod's rows show while the entry row has the focus, and the game's own
        // rows otherwise.
        private static bool m_entryFocused;
        private static bool m_showingPriroTia;
        private static string m_originalTitle;
        // The mod row holding the selector, for the right on-screen description
        private static Row m_focusedRow;

        private static bool IsOurs(ConfigCommandType type)
        {
            // Both ends are checked so RowFor can index m_rows directly. The "no type" value 0 is
            // never ours.
            return (int)type >= TYPE_BASE && (int)type < TYPE_BASE + m_rows.Length;
        }

        private static System.Type m_detailsType;

        // The class that builds the selector rows: the first subclass of the base in a
        // "Serial.*.UI.KeyInput" namespace, or the base itself.  The patched methods are
        // looked up by name at patch time (DetailsMethod), which tolerates a member being
        // inherited from the base class instead.
        private static System.Type DetailsType
        {
            get
            {
                // The result is cached even when the search fails and falls back to the base type,
                // so the search runs at most once.
                if (m_detailsType != null) return m_detailsType;
                var baseType = typeof(ConfigActualDetailsControllerBase);
                m_detailsType = baseType;
                try
                {
                    foreach (var type in AccessTools.GetTypesFromAssembly(baseType.Assembly))
                    {
                        // Only proper subclasses count. The first match in assembly order wins,
                        // and namespaces are compared ordinally.
                        if (!baseType.IsAssignableFrom(type) || type == baseType) continue;
                        if (type.Namespace == null
                            || !type.Namespace.StartsWith("Serial.", StringComparison.Ordinal)) continue;
                        if (!type.Namespace.EndsWith(".UI.KeyInput", StringComparison.Ordinal)) continue;
                        m_detailsType = type;
                        break;
                    }
                }
                catch (Exception e) { Complain("details type", e); }
                PriroTiaMod.LogDebug("config menu: patching " + m_detailsType.FullName);
                return m_detailsType;
            }
        }

        // A method of the details class (or of the base it inherits it from), or null
        private static System.Reflection.MethodBase DetailsMethod(string name, params System.Type[] parameters)
        {
            // Find searches declared members only, so the base class is tried separately for
            // members the subclass inherits.
            var method = Find(DetailsType, name, parameters)
                         ?? Find(typeof(ConfigActualDetailsControllerBase), name, parameters);
            if (method == null) PriroTiaMod.LogDebug("config menu: no method " + name + " to patch on " + DetailsType.Name);
            return method;
        }

        private static System.Reflection.MethodBase Find(System.Type type, string name, System.Type[] parameters)
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.DeclaredOnly;
            try
            {
                // With explicit parameter types, the match must be exact; this is how the two
                // SetDescriptionText overloads are told apart.
                if (parameters.Length > 0) return type.GetMethod(name, flags, null, parameters, null);
                // no parameters given: look the method up by name alone, and only
                // accept it when the name is not overloaded
                System.Reflection.MethodInfo[] all = type.GetMethods(flags);
                System.Reflection.MethodInfo found = null;
                foreach (var method in all)
                {
                    if (method.Name != name) continue;
                    // A name with overloads gives null, which leaves the patch without a target
                    // instead of patching the wrong method.
                    if (found != null) return null; // ambiguous
                    found = method;
                }
                return found;
            }
            catch { return null; }
        }

        private static Row RowFor(ConfigCommandType type)
        {
            return IsOurs(type) ? m_rows[(int)type - TYPE_BASE] : null;
        }

        // The row a game controller builds, or null.  commandsData can be gone mid-rebuild.
        private static ConfigCommandType TypeOf(ConfigCommandController command)
        {
            try
            {
                // 0 stands for "no row" and is never one of the mod's types.
                if (command == null || command.Pointer == IntPtr.Zero) return (ConfigCommandType)0;
                ConfigCommandsData data = command.commandsData;
                if (data == null || data.Pointer == IntPtr.Zero) return (ConfigCommandType)0;
                return data.configCommandType;
            }
            catch (Exception e)
            {
                Complain("row lookup", e);
                return (ConfigCommandType)0;
            }
        }

        private static Row RowFor(ConfigCommandController command)
        {
            return RowFor(TypeOf(command));
        }

        // A row of the game's own booster bonuses, the rows the mod's rows are cloned from.
        private static bool IsBoosterRow(ConfigCommandType type)
        {
            // This relies on the booster bonuses lying in one contiguous range of the game's enum.
            return type >= ConfigCommandType.CHATRESETENEMYSTATUS
                && type <= ConfigCommandType.WILDCARDPOINTS_1;
        }

        // Reported once per site for the lifetime of the process.
        private static void Complain(string site, Exception e)
        {
            // Only the first error from each site is logged; later ones are dropped.
            if (m_complained.Add(site)) PriroTiaMod.LogDebug($"config menu {site} error: {e}");
        }

        private static string[] BuildCounts()
        {
            // With MAX_MESSAGES = 9 this gives ten entries, "Off" then "1" to "9", so an option
            // index equals the message count.
            var counts = new string[MAX_MESSAGES + 1];
            counts[0] = "Off";
            for (int i = 1; i <= MAX_MESSAGES; i++) counts[i] = i.ToString();
            return counts;
        }

        // One row choosing how many messages each of a role's viewers gets per Become the
        // Boss battle; picking zero switches the role off
        private static Row RoleRow(TwitchChatRole role, string who)
        {
            // Choosing zero only clears Allowed and keeps the old Messages, so Get reports 0 until
            // the role is switched on again. Picking 3 sets Allowed and Messages = 3.
            return new Row
            {
                Label = role.Label,
                Description = "Whether " + who + " may talk through the enemies when they summon a Become the Boss battle, and how many messages they get per battle.",
                Options = COUNTS,
                Get = () => role.Allowed ? Math.Clamp(role.Messages, 0, MAX_MESSAGES) : 0,
                Set = index => { role.Allowed = index > 0; if (index > 0) role.Messages = index; }
            };
        }

        // The page's rows, in the order the role list holds them
        private static Row[] BuildRows()
        {
            var rows = new List<Row>
            {
                new Row
                {
                    Label = "Enemies Talk",
                    Description = "Show the summoning viewer's Twitch chat messages on screen as the enemies talking during Become the Boss battles.",
                    Options = ON_OFF,
                    Get = () => TwitchChat.Enabled ? 1 : 0,
                    Set = index => TwitchChat.Enabled = (index == 1)
                }
            };
            foreach (var role in TwitchChat.Roles)
            {
                string who = role.Role == ChatRole.Everyone ? "viewers with no badge" : role.Label.ToLowerInvariant();
                rows.Add(RoleRow(role, who));
            }
            rows.Add(new Row
            {
                Label = "Crowd Battles",
                Description = "When the crowd buys a battle, anyone with an allowed role may talk. This many messages are shared between all of them for the whole battle.",
                Options = COUNTS,
                Get = () => Math.Clamp(TwitchChat.CrowdMessages, 0, MAX_MESSAGES),
                Set = index => TwitchChat.CrowdMessages = index
            });
            // Types are handed out by position: the first row is 1000, the next 1001, and so on.
            // RowFor reverses this by subtracting TYPE_BASE, so the array order and these values
            // must stay in step.
            for (int i = 0; i < rows.Count; i++) rows[i].Type = (ConfigCommandType)(TYPE_BASE + i);
            return rows.ToArray();
        }

        // Where a command whose action is 'type' sits, or -1
        private static int IndexOfType(Il2CppSystem.Collections.Generic.List<ConfigCommandController> commands, ConfigCommandType type)
        {
            if (commands == null) return -1;
            for (int i = 0; i < commands.Count; i++) if (TypeOf(commands[i]) == type) return i;
            return -1;
        }

        // The booster row to clone the mod's rows from, or -1: the first
        // CHATRESETENEMYSTATUS row, otherwise the last of the booster rows
        private static int IndexOfBoosterRow(Il2CppSystem.Collections.Generic.List<ConfigCommandController> commands)
        {
            if (commands == null) return -1;
            int last = -1;
            for (int i = 0; i < commands.Count; i++)
            {
                ConfigCommandType type = TypeOf(commands[i]);
                // A CHATRESETENEMYSTATUS row is preferred as soon as it is found; otherwise the
                // last booster row seen is used.
                if (type == ConfigCommandType.CHATRESETENEMYSTATUS) return i;
                if (IsBoosterRow(type)) last = i;
            }
            return last;
        }

        // Whether the page already holds the mod's entry row
        private static bool HasEntryRow(Il2CppSystem.Collections.Generic.List<ConfigCommandController> commands)
        {
            if (commands == null) return false;
            for (int i = 0; i < commands.Count; i++) if (IsEntryRow(commands[i])) return true;
            return false;
        }

        // The mod's entry row is known by the object name its clone was given
        private static bool IsEntryRow(ConfigCommandController command)
        {
            return command != null && command.gameObject.name == ENTRY_NAME;
        }

        private static bool HasOurRows(Il2CppSystem.Collections.Generic.List<ConfigCommandController> commands)
        {
            if (commands == null) return false;
            for (int i = 0; i < commands.Count; i++) if (RowFor(commands[i]) != null) return true;
            return false;
        }

        // A copy of a row, placed under the same parent, so the copy is built exactly
        // like the template.
        private static ConfigCommandController Clone(ConfigCommandController template, string name)
        {
            // The copy is created under the template's parent, so it joins the same layout.
            var clone = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent).Cast<GameObject>();
            clone.name = name;
            var controller = clone.GetComponent<ConfigCommandController>();
            if (controller == null)
            {
                // Leaving the unlinked copy around would put an empty row in the page.
                UnityEngine.Object.Destroy(clone);
                PriroTiaMod.LogDebug("config menu: clone of " + template.gameObject.name + " lost its controller");
                return null;
            }
            return controller;
        }

        // commandList holds its own item-click index per entry, cloned entries
        // included: every click controller of a row is told the row's current index
        // in the list, so clicks on the mod's rows reach the right entry
        private static void SyncClickIndexes(Il2CppSystem.Collections.Generic.List<ConfigCommandController> commands)
        {
            if (commands == null) return;
            for (int i = 0; i < commands.Count; i++)
            {
                ConfigCommandController command = commands[i];
                if (command == null || command.Pointer == IntPtr.Zero) continue;
                try
                {
                    // Each click controller is optional, so a row missing one still gets the rest.
                    command.commandClickController?.SetContentIndex(i);
                    command.leftArrowClickController?.SetContentIndex(i);
                    command.rightArrowClickController?.SetContentIndex(i);
                    command.dropDownClickController?.SetContentIndex(i);
                }
                catch (Exception e) { Complain("click index", e); }
            }
        }

        // The mod's entry row: a copy of the game's booster selector row, placed straight
        // after it and captioned with the page title.
        private static void InjectEntry(ConfigActualDetailsControllerBase page)
        {
            var commands = page.commandList;
            int boosterRow = IndexOfType(commands, ConfigCommandType.RESETMENUITEM);
            if (boosterRow < 0) return;
            // The focus flag is reset every time the list is built, before the once-only check, so
            // a rebuilt page opens with the game's rows. Pages without the selector row are left
            // untouched.
            m_entryFocused = false;
            // Only once per page
            if (m_entryInjected.Contains(page.Pointer) || HasEntryRow(commands)) return;
            // Even if the clone below throws, this page is not retried every tick
            m_entryInjected.Add(page.Pointer);
            var selector = commands[boosterRow];
            ConfigCommandController entry = Clone(selector, ENTRY_NAME);
            if (entry == null) return;
            // The sibling index places the entry's object right after the selector, matching its
            // list position.
            entry.transform.SetSiblingIndex(selector.transform.GetSiblingIndex() + 1);
            entry.SetNameText(PAGE_TITLE);
            // Inserting shifts every later entry by one, hence the click-index sync that follows.
            commands.Insert(boosterRow + 1, entry);
            m_labelled.Add(entry);
            SyncClickIndexes(commands);
            PriroTiaMod.LogDebug($"config menu: added the '{PAGE_TITLE}' entry after Boost (row {boosterRow + 1} of {commands.Count})");
        }

        // Clone one of the page's booster rows for every one of the mod's rows,
        // so the template's own on-screen drawing stays valid and nothing is constructed
        // from scratch.
        private static void InjectRows(ConfigActualDetailsControllerBase page)
        {
            var commands = page.commandList;
            int boosterRow = IndexOfBoosterRow(commands);
            if (boosterRow < 0) return;

            // A page seen again, or one that already holds the rows, is only recorded and has its
            // mode reapplied; rows are never added twice.
            if (m_injected.Contains(page.Pointer) || HasOurRows(commands))
            {
                // Already built (e.g. this tab was visited before): still make sure the
                // current page mode is applied.
                m_injected.Add(page.Pointer);
                ApplyMode(page);
                return;
            }
            m_injected.Add(page.Pointer);

            ConfigCommandController template = commands[boosterRow];
            int added = 0;
            foreach (var row in m_rows)
            {
                try
                {
                    ConfigCommandController clone = Clone(template, $"cc_{row.Type}");
                    if (clone == null) continue;
                    // The clone goes to the end for now; ApplyMode puts it in its place.
                    clone.transform.SetAsLastSibling();
                    ConfigCommandsData data = clone.commandsData;
                    // RowFor identifies the mod's rows by this type. A clone left with the
                    // template's type would be handled as a game row.
                    if (data != null) data.configCommandType = row.Type;
                    Configure(clone, row);
                    commands.Add(clone);
                    m_labelled.Add(clone);
                    added++;
                }
                catch (Exception e)
                {
                    // A row that fails is logged and skipped; the remaining rows are still added.
                    PriroTiaMod.LogDebug($"config menu: failed to add row '{row.Label}': {e}");
                }
            }
            PriroTiaMod.LogDebug($"config menu: added {added} PriroTia rows to the Boost page (template={template.gameObject.name})");
            ApplyMode(page);
        }

        // Configure a cloned row as one of the mod's own: text, options, active value.
        // Only the arrow selector is ever shown; the slider and the drop-down root
        // the template carries are switched off
        private static void Configure(ConfigCommandController command, Row row)
        {
            command.SetNameText(row.Label);
            command.SetEnableArrowSelectType(true);
            command.SetEnableSliderType(false);
            command.SetEnbaleDropDownRoot(false);
            FillOptions(command, row);
            ApplyIndex(command, row.Get());
        }

        // The row's options, written into the command's own name list
        private static void FillOptions(ConfigCommandController command, Row row)
        {
            command.ClearNameList();
            var names = command.nameList;
            // The list is created when the command has none, so the options are always written
            // somewhere.
            if (names == null)
            {
                names = new Il2CppSystem.Collections.Generic.List<string>();
                command.nameList = names;
            }
            foreach (var option in row.Options) names.Add(option);
        }

        // The selected index, both as the command's target index and as its on-screen
        // arrow text
        private static void ApplyIndex(ConfigCommandController command, int index)
        {
            command.SetTargetIndex(index);
            command.SetChangeArrowCommandText(index);
        }

        // The rows hold the value they show, so they are refilled from the current
        // settings whenever the page's values are initialized
        private static void RefreshValues(ConfigActualDetailsControllerBase page)
        {
            var commands = page.commandList;
            if (commands == null) return;
            for (int i = 0; i < commands.Count; i++)
            {
                ConfigCommandController command = commands[i];
                Row row = RowFor(command);
                if (row == null) continue;
                try
                {
                    FillOptions(command, row);
                    ApplyIndex(command, row.Get());
                }
                catch (Exception e) { PriroTiaMod.LogDebug($"config menu: refresh of '{row.Label}' failed: {e.Message}"); }
            }
        }

        // Which rows of the page are shown, and where they sit.
        //
        // While the entry row has the focus the mod's rows are shown and the game's own
        // rows hidden, otherwise the other way round.  The shown rows come first in both
        // the command list and the sibling order, and the game's rows are remembered
        // for IsHidden.
        private static void ApplyMode(ConfigActualDetailsControllerBase page)
        {
            var commands = page.commandList;
            // A page without the mod's rows is never reordered.
            if (commands == null || !HasOurRows(commands)) return;

            bool crowd = m_entryFocused;
            m_showingPriroTia = crowd;

            var mine = new List<ConfigCommandController>();
            var game = new List<ConfigCommandController>();
            for (int i = 0; i < commands.Count; i++)
            {
                ConfigCommandController command = commands[i];
                if (command == null) continue;
                (RowFor(command) != null ? mine : game).Add(command);
            }
            m_boosterRows.Clear();
            foreach (var command in game) m_boosterRows.Add(command.Pointer);
            var showing = crowd ? mine : game;
            var hiding = crowd ? game : mine;

            // The list is rebuilt with the shown rows first, so their list positions start at 0.
            // The click indexes are synced afterwards because every position may have moved.
            commands.Clear();
            int index = 0;
            foreach (var command in showing)
            {
                command.gameObject.SetActive(true);
                // The sibling order follows the list order, so the on-screen order matches the
                // order the game walks.
                command.transform.SetSiblingIndex(index++);
                commands.Add(command);
            }
            foreach (var command in hiding)
            {
                command.gameObject.SetActive(false);
                command.transform.SetSiblingIndex(index++);
                commands.Add(command);
            }
            SyncClickIndexes(commands);
            PriroTiaMod.LogDebug($"config menu: Boost page showing {(crowd ? PAGE_TITLE : "Boost")} rows ({showing.Count} shown, {hiding.Count} hidden)");
        }

        // Whether the game must ignore a command right now: the mod's rows while the
        // game's rows are showing, and the game's rows while the mod's are showing
        private static bool IsHidden(ConfigCommandController command)
        {
            Row row = RowFor(command);
            if (row != null) return !m_showingPriroTia;
            // Only game rows recorded at the last ApplyMode count as hidden; a game row added
            // later stays usable while the mod's rows show.
            return m_showingPriroTia && command != null && m_boosterRows.Contains(command.Pointer);
        }

        // The page title reads "PriroTia" while the mod's rows are showing; the
        // original caption is put back afterwards.
        private static void ApplyTitle(ConfigController controller)
        {
            Text text = controller?.view?.cheatSettingTitleText;
            if (text == null) return;
            if (m_showingPriroTia)
            {
                // The caption is only remembered when it is not ours, so repeated calls never
                // overwrite the original with PAGE_TITLE.
                if (text.text != PAGE_TITLE) m_originalTitle = text.text;
                text.text = PAGE_TITLE;
            }
            else if (m_originalTitle != null && text.text == PAGE_TITLE)
            {
                // The game rewrote the caption since; only undo our own one
                text.text = m_originalTitle;
            }
        }

        // Keys are compared as objects and, failing that, by their text
        private static bool IsKey(Il2CppSystem.Input.Key key, Il2CppSystem.Input.Key expected)
        {
            // Null keys never match.
            if (key == null || expected == null) return false;
            // The same object matches at once; otherwise two key objects match when their text is
            // identical.
            if (key.Pointer == expected.Pointer) return true;
            try { return string.Equals(key.ToString(), expected.ToString(), StringComparison.Ordinal); }
            catch { return false; }
        }

        // Side handling for the mod's own rows: left/right step the options
        // (wrap); any other key leaves the row alone.
        private static void Step(ConfigCommandController command, Row row, Il2CppSystem.Input.Key key)
        {
            int options = row.Options.Length;
            // The stored index is clamped first, so a stale or out-of-range target still steps
            // sensibly. Wrap example with ten options: 0 stepped left gives (0 + 10 - 1) % 10 = 9,
            // and 9 stepped right gives 0.
            int index = Math.Clamp(command.targetIndex, 0, options - 1);
            if (IsKey(key, Il2CppSystem.Input.Key.Left) || IsKey(key, Il2CppSystem.Input.Key.SwitchLeft)) index = (index + options - 1) % options;
            else if (IsKey(key, Il2CppSystem.Input.Key.Right) || IsKey(key, Il2CppSystem.Input.Key.SwitchRight)) index = (index + 1) % options;
            else return;
            // The setting is written first and the value read back, so the row shows what the
            // setting holds after Get's own clamping, not the raw step.
            row.Set(index);
            ApplyIndex(command, row.Get());
            PriroTiaMod.LogDebug($"config menu: '{row.Label}' -> {row.Options[index]}");
        }

        // The object name of the mod's row a component belongs to (looking up to four
        // levels up), or null
        private static string OwnerName(Component component)
        {
            var transform = component?.transform;
            // The component's own object counts as the first of the four levels.
            for (int d = 0; transform != null && d < 4; d++, transform = transform.parent)
            {
                string name = transform.name;
                // Any "cc_" name is accepted here. LabelFor returns null for names it does not
                // know, so their captions are left alone.
                if (name == ENTRY_NAME || name.StartsWith("cc_", StringComparison.Ordinal)) return name;
            }
            return null;
        }

        // The caption of one of the mod's rows by its object name, or null
        private static string LabelFor(string ownerName)
        {
            if (ownerName == ENTRY_NAME) return PAGE_TITLE;
            foreach (var row in m_rows) if (ownerName == $"cc_{row.Type}") return row.Label;
            return null;
        }

        // Re-asserts the rows' content: rows that are gone are dropped, and every
        // remaining row gets its caption back and, if its arrow selector was hidden,
        // its selector and value
        private static void EnforceRows()
        {
            // The walk runs backwards so RemoveAt never skips the next row.
            for (int i = m_labelled.Count - 1; i >= 0; i--)
            {
                ConfigCommandController command = m_labelled[i];
                try
                {
                    // A row whose object was destroyed is dropped from the list rather than
                    // repaired.
                    if (command == null || command.Pointer == IntPtr.Zero || command.gameObject == null)
                    {
                        m_labelled.RemoveAt(i);
                        continue;
                    }
                    EnforceRow(command);
                }
                catch { m_labelled.RemoveAt(i); }
            }
        }

        private static void EnforceRow(ConfigCommandController command)
        {
            string label = LabelFor(command.gameObject.name);
            Text name = command.view?.nameText;
            if (name != null && label != null && name.text != label) name.text = label;
            Row row = RowFor(command);
            if (row == null) return;
            GameObject arrows = command.view?.arrowSelectTypeRoot;
            // The selector is only rebuilt when it has been hidden, so a healthy row is not reset
            // every tick.
            if (arrows != null && !arrows.activeSelf)
            {
                command.SetEnableArrowSelectType(true);
                command.SetEnableSliderType(false);
                command.SetEnbaleDropDownRoot(false);
                ApplyIndex(command, row.Get());
            }
        }

        public static void Tick()
        {
            // Nothing is done until at least one row has been added.
            if (m_labelled.Count > 0) EnforceRows();
        }

        // The page's command list was built: add the entry and the mod's rows
        [HarmonyPatch]
        public static class InitializeCommandListPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("InitializeCommandList");

            public static void Postfix(ConfigActualDetailsControllerBase __instance)
            {
                try
                {
                    InjectEntry(__instance);
                    InjectRows(__instance);
                }
                catch (Exception e) { Complain("inject", e); }
            }
        }

        [HarmonyPatch]
        public static class InitializeKeyboardValuesPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("InitializeKeyboardConfigValues");

            public static void Postfix(ConfigActualDetailsControllerBase __instance)
            {
                try
                {
                    InjectRows(__instance);
                    RefreshValues(__instance);
                }
                catch (Exception e) { Complain("refresh", e); }
            }
        }

        [HarmonyPatch]
        public static class InitializeGamepadValuesPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("InitializeGamepadConfigValues");

            public static void Postfix(ConfigActualDetailsControllerBase __instance)
            {
                try
                {
                    InjectRows(__instance);
                    RefreshValues(__instance);
                }
                catch (Exception e) { Complain("refresh", e); }
            }
        }

        // The booster page is opened: its rows, mode, values and title are brought up to date
        [HarmonyPatch(typeof(ConfigController), "InitializeGameBoosterSetting")]
        public static class InitializeGameBoosterSettingPatch
        {
            /// <summary>
            /// This runs before the game fills the page, so the rows, mode and values are in place
            /// first.
            /// </summary>
            public static void Prefix(ConfigController __instance)
            {
                try
                {
                    ConfigActualDetailsControllerBase page = __instance.cheatSettingsController;
                    if (page != null)
                    {
                        InjectRows(page);
                        ApplyMode(page);
                        RefreshValues(page);
                    }
                    ApplyTitle(__instance);
                }
                catch (Exception e) { Complain("booster open", e); }
            }

            /// <summary>
            /// The caption is set again after the game's own code, which may have rewritten it. The
            /// rows are also re-checked.
            /// </summary>
            public static void Postfix(ConfigController __instance)
            {
                try
                {
                    ApplyTitle(__instance);
                    EnforceRows();
                }
                catch (Exception e) { Complain("booster opened", e); }
            }
        }

        // Captions written into the mod's rows are replaced with the rows' own labels
        [HarmonyPatch(typeof(ConfigCommandView), "SetNameText")]
        public static class SetNameTextPatch
        {
            public static void Prefix(ConfigCommandView __instance, ref string text)
            {
                try
                {
                    string owner = OwnerName(__instance);
                    if (owner == null) return;
                    string label = LabelFor(owner);
                    // The caption passed in is swapped for the row's own label, so the game can
                    // never rename the mod's rows.
                    if (label != null && text != label) text = label;
                }
                catch (Exception e) { Complain("name text", e); }
            }
        }

        // Where the focus ring is, so the on-screen description text can be answered
        // for the mod's own rows as well as for its entry row
        [HarmonyPatch(typeof(ConfigCommandController), "SetFocus")]
        public static class SetFocusPatch
        {
            public static void Postfix(ConfigCommandController __instance, bool isFocus)
            {
                try
                {
                    // Only gaining focus updates the state; losing focus leaves it for the next
                    // focused row.
                    if (!isFocus) return;
                    // Focus on any other row clears the entry flag, so leaving the entry switches
                    // back to the game's rows at the next ApplyMode.
                    m_entryFocused = IsEntryRow(__instance);
                    m_focusedRow = RowFor(__instance);
                }
                catch (Exception e) { Complain("focus", e); }
            }
        }

        // All options as the player sees them
        [HarmonyPatch]
        public static class SetCommandNameListPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SetCommandNameList");

            public static bool Prefix(ConfigCommandController controller)
            {
                try
                {
                    Row row = RowFor(controller);
                    if (row == null) return true;
                    FillOptions(controller, row);
                    // The game's own option list is skipped for the mod's rows, which are filled
                    // from Row.Options instead.
                    return false;
                }
                catch (Exception e) { Complain("name list", e); return true; }
            }
        }

        // Drop-down flag only; our rows never have a drop-down
        [HarmonyPatch]
        public static class SetCommandUseTypePatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SetCommandUseType");

            public static bool Prefix(ConfigCommandController controller)
            {
                // The game's code is skipped for the mod's rows so it cannot give them a
                // drop-down.
                try { return RowFor(controller) == null; }
                catch (Exception e) { Complain("use type", e); return true; }
            }
        }

        // The mod's rows get their own left/right handling (wrap within the options);
        // every other row is left to the game's own code.
        [HarmonyPatch]
        public static class SwitchArrowSelectPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SwitchArrowSelectTypeProcess");

            public static bool Prefix(ConfigCommandController controller, Il2CppSystem.Input.Key key)
            {
                try
                {
                    Row row = RowFor(controller);
                    // Rows other than the mod's fall through to the game.
                    if (row == null) return true;
                    Step(controller, row, key);
                    return false;
                }
                catch (Exception e) { Complain("arrow step", e); return true; }
            }
        }

        // The game sets up the rows' clicks: the click indexes are synced again when
        // the page holds the mod's rows or its entry
        [HarmonyPatch]
        public static class SettingClicksPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SettingClicks");

            public static void Postfix(ConfigActualDetailsControllerBase __instance)
            {
                try
                {
                    var commands = __instance.commandList;
                    // Pages without any mod rows keep the game's own click indexes.
                    if (HasOurRows(commands) || HasEntryRow(commands)) SyncClickIndexes(commands);
                }
                catch (Exception e) { Complain("clicks", e); }
            }
        }

        // The on-screen description for the focused mod row or the entry row
        [HarmonyPatch]
        public static class SetDescriptionTextPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SetDescriptionText", typeof(string));

            public static void Prefix(ref string text)
            {
                try
                {
                    Row row = m_focusedRow;
                    // A row's description only replaces the text while the mod's rows are showing.
                    // The entry text is used only when no mod row has the focus and the game's
                    // rows are showing.
                    if (row != null && m_showingPriroTia && text != row.Description) text = row.Description;
                    else if (row == null && m_entryFocused && text != ENTRY_DESCRIPTION && !m_showingPriroTia) text = ENTRY_DESCRIPTION;
                }
                catch (Exception e) { Complain("description text", e); }
            }
        }

        // The game's after-popup handling is skipped for the mod's rows
        [HarmonyPatch]
        public static class SwitchPopupAfterProcessPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SwitchPopupAfterProcess");

            public static bool Prefix(ConfigCommandType type)
            {
                // Returning false skips the game's handling; any other type goes through.
                try { return !IsOurs(type); }
                catch (Exception e) { Complain("popup after", e); return true; }
            }
        }

        // Descriptions of the mod's rows, and of the entry row while it has the focus
        [HarmonyPatch]
        public static class SwitchDescriptionTextPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SwitchDescriptionText");

            public static bool Prefix(ConfigCommandType type, ref string __result)
            {
                try
                {
                    Row row = RowFor(type);
                    if (row != null)
                    {
                        __result = row.Description;
                        return false;
                    }
                    // The entry is a clone of the RESETMENUITEM row and keeps its type. Only the
                    // focus flag tells the two apart.
                    if (type == ConfigCommandType.RESETMENUITEM && m_entryFocused)
                    {
                        __result = ENTRY_DESCRIPTION;
                        return false;
                    }
                    return true;
                }
                catch (Exception e) { Complain("description", e); return true; }
            }
        }

        [HarmonyPatch]
        public static class SetDescriptionTextByValuePatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("SetDescriptionText", typeof(ConfigCommandType), typeof(int));

            public static bool Prefix(ConfigCommandType type, ref string __result)
            {
                try
                {
                    Row row = RowFor(type);
                    if (row == null) return true;
                    __result = row.Description;
                    return false;
                }
                catch (Exception e) { Complain("description", e); return true; }
            }
        }

        // Hidden rows are never usable; the mod's shown rows always are
        [HarmonyPatch]
        public static class IsNotUsableCommandPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("IsNotUsableCommand");

            public static bool Prefix(ConfigCommandController command, ref bool __result)
            {
                try
                {
                    // The hidden check comes first, so one of the mod's rows is unusable while the
                    // game's rows show.
                    if (IsHidden(command))
                    {
                        __result = true;
                        return false;
                    }
                    if (RowFor(command) == null) return true;
                    __result = false;
                    return false;
                }
                catch (Exception e) { Complain("usable", e); return true; }
            }
        }

        // Hidden rows are never selectable; the mod's shown rows always are
        [HarmonyPatch]
        public static class IsNotSelectableCommandPatch
        {
            public static System.Reflection.MethodBase TargetMethod() => DetailsMethod("IsNotSelectableCommand");

            public static bool Prefix(ConfigCommandController command, ref bool __result)
            {
                try
                {
                    // The same order as for usability: hidden wins over being one of the mod's
                    // rows.
                    if (IsHidden(command))
                    {
                        __result = true;
                        return false;
                    }
                    if (RowFor(command) == null) return true;
                    __result = false;
                    return false;
                }
                catch (Exception e) { Complain("selectable", e); return true; }
            }
        }
    }
}
