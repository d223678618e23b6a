/*
 * Checks the Last family's effects by sending codes to the running mod and reading party data from
 * UserDataManager and battle units from BattlePlugManager. Most facts run inside Restoring, so the
 * shared party goes back to the same HP, names, gil and items whatever the fact did. Battles are
 * entered with the "forcebattle" code. A few facts call the mod's static helpers or TwitchChat
 * directly, and the chat fact stands up its own local IRC listener.
 */
using Last.Battle;
using Last.Data.User;
using Last.Defaine;
using Last.Management;
using Last.Systems;
using Last.UI.KeyInput;
using PriroTia.Utilities;

namespace PriroTia.Tests;

/// <summary>The Last family's effects through the running mod: party HP, conditions, enemies, gil, items, equipment, names, the message window, the settings rows and chat.</summary>
[Collection("mod")]
public class LastTests(ModFixture fx)
{
    /// <summary>
    /// Slots are zero-based while codes are one-based: "_1" changes Member(0).
    /// </summary>
    private static OwnedCharacterData Member(int slot) => UserDataManager.Instance().GetMemberData(slot);
    /// <summary>
    /// Matches on corpsIndex and throws if no player unit has that index, so it only works during a
    /// battle.
    /// </summary>
    private static BattlePlayerData Unit(int slot) => BattlePlugManager.instance.GetPlayerUnits().First(u => u.corpsIndex == slot);
    /// <summary>
    /// Returns null when no owned item has that name, which the equipment fact relies on.
    /// </summary>
    private static Last.Data.User.OwnedItemData Owned(string name) => UserDataManager.Instance().normalOwnedItems.Values.FirstOrDefault(i => i.NaturalName == name);

    /// <summary>Runs body with the party restored afterwards (HP, conditions, names, gil, items, no battle, no queued message).</summary>
    private static void Restoring(Action body)
    {
        try { body(); }
        finally
        {
            // The battle is ended before the party is reset.
            if (BattlePlugManager.instance.IsBattle()) BattlePlugManager.instance.End();
            foreach (var m in UserDataManager.Instance().Members) { m.parameter.currentHP = m.parameter.maxHP; m.parameter.CurrentConditionList.Clear(); }
            string[] names = ["Hero", "Mage", "Thief", "Knight", "Monk"];
            // Names are restored by slot, so five members must be present at this point.
            for (int i = 0; i < names.Length; i++) Member(i).Name = names[i];
            UserDataManager.Instance().OwendGil = 0;
            var items = UserDataManager.Instance().normalOwnedItems;
            // The keys are copied first because entries are removed during the loop. Only items
            // with a Weapon survive.
            foreach (int id in items.Keys.ToList()) if (items[id].Weapon == null) items.Remove(id);
            // Empties the message queue so no message carries over into the next fact.
            PriroTiaMod._msgs.Clear();
        }
    }

    private void Ok(string code) => fx.App.WaitForEffect(fx.App.Send(code), "Success");

    private void EnterBattle() => Ok("forcebattle");

    [Fact]
    public void PartyHpOnTheFieldHealsDamagesAndFloorsAtOne() => Restoring(() =>
    {
        Ok("smalldamage_1");
        Assert.Equal(80, Member(0).parameter.currentHP);
        Ok("smallheal_1");
        Assert.Equal(100, Member(0).parameter.currentHP);
        // At full HP a full heal is retried.
        fx.App.WaitForEffect(fx.App.Send("fullheal_1"), "Retry");
        Ok("settoone_2");
        Assert.Equal(1, Member(1).parameter.currentHP);
        // At 1 HP further damage is retried and HP stays at 1.
        fx.App.WaitForEffect(fx.App.Send("smalldamage_2"), "Retry");
        Assert.Equal(1, Member(1).parameter.currentHP);
        Ok("fullheal_all");
        Assert.Equal(100, Member(1).parameter.currentHP);
    });

    [Fact]
    public void KillAndReviveOnTheField() => Restoring(() =>
    {
        Ok("killplayer_3");
        Assert.Equal(0, Member(2).parameter.currentHP);
        Assert.True(PriroTiaMod.KOcheck(2));
        // A colonist at 0 HP cannot be healed, so the heal is retried until "reviveplayer" brings
        // them back to 100.
        fx.App.WaitForEffect(fx.App.Send("smallheal_3"), "Retry");
        Ok("reviveplayer");
        Assert.Equal(100, Member(2).parameter.currentHP);
        Assert.False(PriroTiaMod.KOcheck(2));
    });

    [Fact]
    public void PartyHpInBattleCapsHealsAndMarksKo() => Restoring(() =>
    {
        EnterBattle();
        Assert.True(BattlePlugManager.instance.IsBattle());
        Ok("settoone_2");
        Assert.Equal(1, Unit(1).BattleUnitDataInfo.Parameter.currentHP);
        // In battle, "settoone" leaves the unit at 1 HP with the KO condition.
        Assert.Contains(ConditionType.KO, Unit(1).BattleUnitDataInfo.GetConditionType());
        Ok("smallheal_2");
        // A small heal in battle adds 25, taking HP from 1 to 26, and clears KO.
        Assert.Equal(26, Unit(1).BattleUnitDataInfo.Parameter.currentHP);
        Assert.DoesNotContain(ConditionType.KO, Unit(1).BattleUnitDataInfo.GetConditionType());
        Ok("killplayer_1");
        Assert.Equal(0, Unit(0).BattleUnitDataInfo.Parameter.currentHP);
        Assert.Contains(ConditionType.HP0, Unit(0).BattleUnitDataInfo.GetConditionType());
    });

    [Fact]
    public void StatusAndBuffsNeedABattleAndAddConditions() => Restoring(() =>
    {
        // Outside a battle the status code is retried.
        fx.App.WaitForEffect(fx.App.Send("statusaddpoison_all"), "Retry");
        EnterBattle();
        Ok("statusaddpoison_all");
        // Only the first four player units are checked.
        Assert.All(BattlePlugManager.instance.GetPlayerUnits().Take(4), u => Assert.Contains(ConditionType.Poison, u.BattleUnitDataInfo.GetConditionType()));
        Ok("buffaddatk_all");
        Assert.Contains(ConditionType.ATK_UP_SMALL, Unit(0).BattleUnitDataInfo.GetConditionType());
        Ok("buffregen_random");
        Assert.Single(BattlePlugManager.instance.GetPlayerUnits(), u => u.BattleUnitDataInfo.GetConditionType().Contains(ConditionType.HP_AUTO_RECOVERY));
        PriroTiaMod._msgs.Clear();
        Ok("buffremove_random");
        // Runs 200 frames and then checks that no message window opened after "buffremove_random".
        StandIn.Engine.RunUntil(() => false, 200);
        Assert.False(Il2CppSystem.SingletonMonoBehaviour<SystemMessageWindowManager>.Instance.IsOpen);
        Ok("buffremove_all");
        Assert.DoesNotContain(ConditionType.ATK_UP_SMALL, Unit(0).BattleUnitDataInfo.GetConditionType());
        var members = UserDataManager.Instance().Members;
        var benched = members.GetRange(3, 2);
        // Members 3 and 4 are benched for the one code and put back in the finally, because
        // Restoring renames all five slots.
        members.RemoveRange(3, 2);
        try { Ok("buffaddmega_random"); }
        finally { members.AddRange(benched); }
        Assert.Single(BattlePlugManager.instance.GetPlayerUnits(), u => u.BattleUnitDataInfo.GetConditionType().Contains(ConditionType.DEF_UP2));
    });

    [Fact]
    public void EnemiesAreDamagedHealedAndKilledInAForcedBattle() => Restoring(() =>
    {
        // Enemy codes are retried outside a battle.
        fx.App.WaitForEffect(fx.App.Send("damageenemy_all"), "Retry");
        EnterBattle();
        var enemies = BattlePlugManager.instance.GetEnemyUnits();
        Assert.NotEmpty(enemies);
        var first = enemies[0].BattleUnitDataInfo.Parameter;
        int max = first.ConfirmedMaxHp();
        Ok("damageenemy_all");
        // Damage is the larger of a quarter of max HP and 20. For example, max 200 takes 50 and
        // leaves 150, while max 60 takes 20 and leaves 40.
        Assert.Equal(max - Math.Max(max / 4, 20), first.currentHP);
        Ok("killenemy_all");
        Assert.All(BattlePlugManager.instance.GetEnemyUnits(), e => Assert.True(e.BattleUnitDataInfo.Parameter.currentHP <= 0));
    });

    [Fact]
    public void GilAndNamesChange() => Restoring(() =>
    {
        Ok("givegil_1000");
        Assert.Equal(1000, UserDataManager.Instance().OwendGil);
        Ok("rename_2");
        Assert.Equal("tester", Member(1).Name);
    });

    [Fact]
    public void QueuedMessagesShowOneAtATimeWithTheGap() => Restoring(() =>
    {
        var window = Il2CppSystem.SingletonMonoBehaviour<SystemMessageWindowManager>.Instance;
        // The queue is emptied so the two messages from these codes are the only ones in it.
        PriroTiaMod._msgs.Clear();
        Ok("givegil_100");
        Ok("rename_1");
        StandIn.Engine.RunUntil(() => window.IsOpen, 60);
        Assert.Equal("tester gave you 100 gil", window.systemWindowController.view.Message);
        // After the window closes, the view still shows the first text. The second message only
        // opens later, which is the gap between messages.
        StandIn.Engine.RunUntil(() => !window.IsOpen, 200);
        Assert.Equal("tester gave you 100 gil", window.systemWindowController.view.Message);
        StandIn.Engine.RunUntil(() => window.IsOpen, 100);
        Assert.Equal("Renamed Hero to tester", window.systemWindowController.view.Message);
    });

    [Fact]
    public void ViewerBattleJoinsTheChannelAndShowsTheViewersChat() => Restoring(() =>
    {
        // Port 0 takes any free port, and the mod's chat config is pointed at it.
        var irc = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        irc.Start();
        fx.Mod.Config.Bind("Twitch Chat", "ChatServer", "").Value = "127.0.0.1";
        fx.Mod.Config.Bind("Twitch Chat", "ChatPort", 0).Value = ((System.Net.IPEndPoint)irc.LocalEndpoint).Port;
        try
        {
            // Built by hand so the request carries a Twitch target channel and a fixed id to wait
            // on.
            var request = new ConnectorLib.JSON.EffectRequest { id = 4242, code = "viewerbattle", viewer = "tester", targets = Newtonsoft.Json.Linq.JArray.Parse("[{\"service\":\"twitch\",\"name\":\"chan\"}]") };
            fx.App.Write(request);
            fx.App.WaitForEffect(4242, "Success");
            Assert.True(BattlePlugManager.instance.IsBattle());
            var accept = irc.AcceptTcpClientAsync();
            StandIn.Engine.RunUntil(() => accept.IsCompleted, 600, realTime: true);
            using var chat = accept.Result;
            var reader = new StreamReader(chat.GetStream());
            var writer = new StreamWriter(chat.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var login = new List<string>();
            while (!login.Any(l => l.StartsWith("JOIN"))) login.Add(reader.ReadLine());
            Assert.Contains("JOIN #chan", login);
            // A tagged PRIVMSG with a badge. The window should show it as "display name: text".
            writer.WriteLine("@badges=vip/1;display-name=chan :chan!chan@chan.tmi.twitch.tv PRIVMSG #chan :hello there");
            var window = Il2CppSystem.SingletonMonoBehaviour<SystemMessageWindowManager>.Instance;
            StandIn.Engine.RunUntil(() => window.systemWindowController.view.Message == "chan: hello there", 900, realTime: true);
            Assert.Equal("chan: hello there", window.systemWindowController.view.Message);
        }
        finally { PriroTia.Utilities.TwitchChat.Disconnect(); irc.Stop(); }
    });

    [Fact]
    public void GilIsTakenItemsGivenAndTheWeaponStepped() => Restoring(() =>
    {
        fx.Mod.inventoryDict.Clear();
        UserDataManager.Instance().OwendGil = 250;
        // Taking 1000 from 250 stops at 0. Taking from 0 is then retried.
        Ok("takegil_1000");
        Assert.Equal(0, UserDataManager.Instance().OwendGil);
        fx.App.WaitForEffect(fx.App.Send("takegil_100"), "Retry");
        Ok("giveitem_Eye+Drops_6");
        // One Eye Drops is owned after the code.
        Assert.Equal(1, Owned("Eye Drops").Count);
        Ok("weapon_upgrade_1");
        Assert.Equal("Great Sword", Member(0).EquipmentData[EquipSlotType.Slot1].NaturalName);
        // An upgrade equips the next weapon and removes the old one from the owned items, and a
        // downgrade does the reverse.
        Assert.Null(Owned("Sword"));
        Ok("weapon_downgrade_1");
        Assert.Equal("Sword", Member(0).EquipmentData[EquipSlotType.Slot1].NaturalName);
        Assert.Null(Owned("Great Sword"));
        Ok("armor_upgrade_1");
        Ok("armor_upgrade_1");
        Ok("gauntlets_upgrade_1");
        // Two armour upgrades reach Heavy Armour, and one gauntlet upgrade gives Light Gloves.
        Assert.Equal(["Heavy Armour", "Light Gloves"], new[] { EquipSlotType.Slot3, EquipSlotType.Slot5 }.Select(s => Member(0).EquipmentData[s].NaturalName));
        Ok("armor_downgrade_1");
        Assert.Equal("Light Armour", Member(0).EquipmentData[EquipSlotType.Slot3].NaturalName);
        Ok("testeffect");
        Assert.Equal([1, 2, 1], new[] { "Potion", "Eye Drops", "Lightning Scroll" }.Select(n => Owned(n).Count));
        // "testeffect" adds a Potion, an Eye Drops and a Lightning Scroll, and inventoryDict
        // records the two Eye Drops.
        Assert.Equal(2, fx.Mod.inventoryDict["Eye Drops"]);
        fx.Mod.inventoryDict.Clear();
    });

    [Fact]
    public void StatusesAreRemovedOnTheFieldAndInBattle() => Restoring(() =>
    {
        var conditions = Member(0).parameter.CurrentConditionList;
        conditions.Add(new Last.Data.Condition { ConditionType = 10 });
        conditions.Add(new Last.Data.Condition { ConditionType = 9 });
        Ok("statusremovepoison_all");
        // "statusremovepoison" takes out the type-10 entry and leaves the type-9 one.
        Assert.Equal([9], conditions.Select(c => c.ConditionType));
        Ok("statusremoveall_all");
        Assert.Empty(conditions);
        EnterBattle();
        Unit(1).BattleUnitDataInfo.Conditions.Add(ConditionType.SLEEP);
        Ok("statusremoveall_random");
        // In battle, "statusremoveall_random" clears the unit's conditions.
        Assert.Empty(Unit(1).BattleUnitDataInfo.Conditions);
    });

    [Fact]
    public void EnemiesAreHealedByTheirMaxHp() => Restoring(() =>
    {
        // Healing an enemy outside a battle is retried.
        fx.App.WaitForEffect(fx.App.Send("healenemy_all"), "Retry");
        EnterBattle();
        var enemy = BattlePlugManager.instance.GetEnemyUnits()[0].BattleUnitDataInfo.Parameter;
        enemy.currentHP = 1;
        Ok("healenemy_all");
        // The heal adds the full max HP to 1 with no cap.
        Assert.Equal(1 + enemy.ConfirmedMaxHp(), enemy.currentHP);
    });

    [Fact]
    public void ViewerBattleNamesAndScalesTheEnemiesThenRestoresTheNames() => Restoring(() =>
    {
        var messages = Il2CppSystem.SingletonMonoBehaviour<MessageManager>.Instance.GetMessageDictionary();
        // A copy of the message names, used to check they are restored.
        var names = messages.ToDictionary(m => m.Key, m => m.Value);
        Ok("viewerbattle");
        var enemies = BattlePlugManager.instance.GetEnemyUnits();
        // Waits up to 120 for every enemy to reach level 12.
        StandIn.Engine.RunUntil(() => enemies.All(e => e.BattleUnitDataInfo.Parameter.ConfirmedLevel() == 12), 120);
        Assert.All(enemies, e => Assert.Equal("tester", messages[e.MonsterMaster.MesIdName]));
        // Scaling raises each enemy's HP above its master HP.
        Assert.All(enemies, e => Assert.True(e.BattleUnitDataInfo.Parameter.currentHP > e.MonsterMaster.Hp));
        BattlePlugManager.instance.End();
        StandIn.Engine.RunUntil(() => !messages.ContainsValue("tester"), 120);
        // After the battle ends, every name entry is back as it was.
        Assert.Equal(names, messages.ToDictionary(m => m.Key, m => m.Value));
    });

    [Fact]
    public void ThePriroTiaEntryOfTheSettingsScreenChangesTheChatSettings()
    {
        var config = UnityEngine.Object.FindObjectOfType<ConfigController>();
        var page = config.cheatSettingsController;
        var settings = UnityEngine.GameObject.Find("SettingsPage").GetComponent<ConfigActualDetailsControllerBase>();
        var moderators = TwitchChat.Roles.First(r => r.Role == ChatRole.Moderator);
        (bool talk, int mods, int crowd) = (TwitchChat.Enabled, moderators.Messages, TwitchChat.CrowdMessages);
        // Looks only at active rows, matching on the label text.
        ConfigCommandController Row(string label) => page.commandList.First(c => c.gameObject.activeSelf && c.view.nameText.text == label);
        try
        {
            settings.InitializeCommandList();
            page.InitializeCommandList();
            // Focuses the "PriroTia" entry before InitializeGameBoosterSetting, so the page shows
            // this mod's rows.
            settings.commandList.First(c => c.view.nameText.text == "PriroTia").SetFocus(true);
            config.InitializeGameBoosterSetting();
            Assert.Equal("PriroTia", config.view.cheatSettingTitleText.text);
            page.SwitchArrowSelectTypeProcess(Row("Enemies Talk"), Il2CppSystem.Input.Key.Right);
            // Right on "Enemies Talk" flips TwitchChat.Enabled.
            Assert.Equal(!talk, TwitchChat.Enabled);
            page.SwitchArrowSelectTypeProcess(Row("Moderators"), Il2CppSystem.Input.Key.Left);
            Assert.Equal(mods - 1, moderators.Messages);
            // Left lowers the moderator allowance by one, and the row's text follows it.
            Assert.Equal((mods - 1).ToString(), Row("Moderators").view.arrowCommandText.text);
            page.SwitchArrowSelectTypeProcess(Row("Crowd Battles"), Il2CppSystem.Input.Key.Right);
            // The crowd change is written to the "CrowdMessages" config entry.
            Assert.Equal(crowd + 1, fx.Mod.Config.Bind("Twitch Chat", "CrowdMessages", 0).Value);
        }
        finally
        {
            (TwitchChat.Enabled, moderators.Messages, TwitchChat.CrowdMessages) = (talk, mods, crowd);
            // Refocuses "Boost" so the settings page shows its usual rows again.
            settings.commandList.First(c => c.view.nameText.text == "Boost").SetFocus(true);
            config.InitializeGameBoosterSetting();
        }
    }

    [Fact]
    public void PartyNamesGoToTheAppAsMetadata() => Restoring(() =>
    {
        fx.App.Send("rename_3");
        // Renaming slot 3 sends a DataResponse whose key uses the one-based slot.
        var name = fx.App.WaitFor(m => (string)m["type"] == "DataResponse" && (string)m["key"] == "charactername3");
        Assert.Equal("tester", (string)name["data"]);
    });

    [Fact]
    public void ChangeHpStopsAtOneAndHealsNoFurtherThanMax() => Restoring(() =>
    {
        // Returns true when HP changed. -500 from 100 stops at 1.
        Assert.True(PriroTiaMod.changeHP(0, -500));
        Assert.Equal(1, Member(0).parameter.currentHP);
        // At 1 HP, further damage changes nothing and returns false. +500 stops at max HP, which
        // is 100 here.
        Assert.False(PriroTiaMod.changeHP(0, -5));
        Assert.True(PriroTiaMod.changeHP(0, 500));
        Assert.Equal(100, Member(0).parameter.currentHP);
    });

    [Fact]
    public void ChatAllowanceGoesByTheFirstAllowedRole()
    {
        Assert.True(TwitchChat.TryGetAllowance(new ChatLine("a", "A", "hi", false, true, false, true), out ChatRole role, out int messages));
        // This line is allowed as Moderator with 5 messages.
        Assert.Equal((ChatRole.Moderator, 5), (role, messages));
        // With all four flags false, no role allows the line.
        Assert.False(TwitchChat.TryGetAllowance(new ChatLine("b", "B", "hi", false, false, false, false), out _, out _));
    }

    [Fact]
    public void ChatMessagesAreSanitisedAndCutAtSixty()
    {
        // Angle brackets and the control character are removed, runs of spaces become one and the
        // ends are trimmed, so the "b" stays.
        Assert.Equal("hi b there", TwitchChat.SanitizeMessage("  hi <b>  there\u0001 "));
        // 100 characters are cut to 60.
        Assert.Equal(new string('x', 60), TwitchChat.SanitizeMessage(new string('x', 100)));
    }
}
