using Last.Battle;
using Last.Data.User;
using Last.Defaine;
using Last.Management;

namespace PriroTia.Tests;

/// <summary>The Last family's effects through the running mod: party HP, conditions, enemies, gil, names and the message window.</summary>
[Collection("mod")]
public class LastTests(ModFixture fx)
{
    private static OwnedCharacterData Member(int slot) => UserDataManager.Instance().GetMemberData(slot);
    private static BattlePlayerData Unit(int slot) => BattlePlugManager.instance.GetPlayerUnits().First(u => u.corpsIndex == slot);

    /// <summary>Runs body with the party restored afterwards (HP, conditions, names, gil, no battle, no queued message).</summary>
    private static void Restoring(Action body)
    {
        try { body(); }
        finally
        {
            if (BattlePlugManager.instance.IsBattle()) BattlePlugManager.instance.End();
            foreach (var m in UserDataManager.Instance().Members) { m.parameter.currentHP = m.parameter.maxHP; m.parameter.CurrentConditionList.Clear(); }
            string[] names = ["Hero", "Mage", "Thief", "Knight", "Monk"];
            for (int i = 0; i < names.Length; i++) Member(i).Name = names[i];
            UserDataManager.Instance().OwendGil = 0;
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
        fx.App.WaitForEffect(fx.App.Send("fullheal_1"), "Retry");
        Ok("settoone_2");
        Assert.Equal(1, Member(1).parameter.currentHP);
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
        Assert.Contains(ConditionType.KO, Unit(1).BattleUnitDataInfo.GetConditionType());
        Ok("smallheal_2");
        Assert.Equal(26, Unit(1).BattleUnitDataInfo.Parameter.currentHP);
        Assert.DoesNotContain(ConditionType.KO, Unit(1).BattleUnitDataInfo.GetConditionType());
        Ok("killplayer_1");
        Assert.Equal(0, Unit(0).BattleUnitDataInfo.Parameter.currentHP);
        Assert.Contains(ConditionType.HP0, Unit(0).BattleUnitDataInfo.GetConditionType());
    });

    [Fact]
    public void StatusAndBuffsNeedABattleAndAddConditions() => Restoring(() =>
    {
        fx.App.WaitForEffect(fx.App.Send("statusaddpoison_all"), "Retry");
        EnterBattle();
        Ok("statusaddpoison_all");
        Assert.All(BattlePlugManager.instance.GetPlayerUnits().Take(4), u => Assert.Contains(ConditionType.Poison, u.BattleUnitDataInfo.GetConditionType()));
        Ok("buffaddatk_all");
        Assert.Contains(ConditionType.ATK_UP_SMALL, Unit(0).BattleUnitDataInfo.GetConditionType());
        Ok("buffregen_random");
        Assert.Single(BattlePlugManager.instance.GetPlayerUnits(), u => u.BattleUnitDataInfo.GetConditionType().Contains(ConditionType.HP_AUTO_RECOVERY));
        Ok("buffremove_all");
        Assert.DoesNotContain(ConditionType.ATK_UP_SMALL, Unit(0).BattleUnitDataInfo.GetConditionType());
    });

    [Fact]
    public void EnemiesAreDamagedHealedAndKilledInAForcedBattle() => Restoring(() =>
    {
        fx.App.WaitForEffect(fx.App.Send("damageenemy_all"), "Retry");
        EnterBattle();
        var enemies = BattlePlugManager.instance.GetEnemyUnits();
        Assert.NotEmpty(enemies);
        var first = enemies[0].BattleUnitDataInfo.Parameter;
        int max = first.ConfirmedMaxHp();
        Ok("damageenemy_all");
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
        PriroTiaMod._msgs.Clear();
        Ok("givegil_100");
        Ok("rename_1");
        StandIn.Engine.RunUntil(() => window.IsOpen, 60);
        Assert.Equal("tester gave you 100 gil", window.systemWindowController.view.Message);
        StandIn.Engine.RunUntil(() => !window.IsOpen, 200);
        Assert.Equal("tester gave you 100 gil", window.systemWindowController.view.Message);
        StandIn.Engine.RunUntil(() => window.IsOpen, 100);
        Assert.Equal("Renamed Hero to tester", window.systemWindowController.view.Message);
    });

    [Fact]
    public void ViewerBattleJoinsTheChannelAndShowsTheViewersChat() => Restoring(() =>
    {
        var irc = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        irc.Start();
        fx.Mod.Config.Bind("Twitch Chat", "ChatServer", "").Value = "127.0.0.1";
        fx.Mod.Config.Bind("Twitch Chat", "ChatPort", 0).Value = ((System.Net.IPEndPoint)irc.LocalEndpoint).Port;
        try
        {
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
            writer.WriteLine("@badges=vip/1;display-name=chan :chan!chan@chan.tmi.twitch.tv PRIVMSG #chan :hello there");
            var window = Il2CppSystem.SingletonMonoBehaviour<SystemMessageWindowManager>.Instance;
            StandIn.Engine.RunUntil(() => window.systemWindowController.view.Message == "chan: hello there", 900, realTime: true);
            Assert.Equal("chan: hello there", window.systemWindowController.view.Message);
        }
        finally { PriroTia.Utilities.TwitchChat.Disconnect(); irc.Stop(); }
    });
}
