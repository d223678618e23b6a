using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using ConnectorLib.JSON;

namespace BepinControl
{
    /// <summary>
    /// Handlers for viewer effects. Each checks game state, queues its change on Mod.ActionQueue
    /// and answers right away with Success, Retry or Unavailable.
    /// </summary>
    public static class EffectDelegates
    {
        /// <summary>
        /// Shared generator used only to shuffle characters in KillNearbyEnemy. Other random picks
        /// use Mod.rnd.
        /// </summary>
        public static System.Random rng = new System.Random();

        public static EffectResponse DropCurrentWeapon(ControlClient client, EffectRequest req)
        {
            // Retry unless a weapon is equipped and still in the inventory. The weapon found now
            // is the one dropped later.
            ItemDrop.ItemData weapon = Player.m_localPlayer.GetCurrentWeapon();
            if (weapon != null && Player.m_localPlayer.GetInventory().ContainsItem(weapon))
            {
                EffectStatus status = EffectStatus.Success;
                string message = "";

                try
                {
                    // Game changes go through Mod.ActionQueue and run later, so Success here means
                    // the action was queued. The try only covers the enqueue call, and an
                    // exception thrown inside the action is not caught by it.
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        Inventory inv = Player.m_localPlayer.GetInventory();
                        // Drops one of the weapon's stack.
                        Player.m_localPlayer.DropItem(inv, weapon, 1);
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " dropped your weapon");
                    });
                }
                catch (Exception e)
                {
                    Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
                }


                return new EffectResponse(req.ID, status, message);
            }

            return new EffectResponse(req.ID, EffectStatus.Retry, "");
        }

        public static EffectResponse GiveItems(ControlClient client, EffectRequest req)
        {

            (string, int)[] items;

            // An unknown code means no gift set, answered as Unavailable.
            if (!Gifts.Sets.TryGetValue(req.code, out items))
            {
                //Invalid gift set, this probably shouldn't be possible
                return new EffectResponse(req.ID, EffectStatus.Unavailable, "Unknown gift '" + req.code + "'");
            }

            //There's no actual failure state
            //Shuffling it into the queue to make sure it doesn't give on main menu
            Mod.ActionQueue.Enqueue(() =>
            {
                // Unlike most effects, this try sits inside the queued action, so errors raised
                // while dropping the gift are logged here.
                try
                {
                    // The message appears only when Gifts.Drop reports true.
                    if (Gifts.Drop(req.viewer, items))
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " sent you a package");
                }
                catch (Exception e)
                {
                    Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
                }

            });
            // Success is sent before the gift is dropped.
            return new EffectResponse(req.ID, EffectStatus.Success, "");
        }

        public static EffectResponse TPPlayerToRandom(ControlClient client, EffectRequest req)
        {
            // With only the local player in the list there is nobody to teleport to. Answer Retry.
            if (ZNet.instance.GetPlayerList().Count == 1) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            Player target = null;
            Player choice = null;

            // Take a few steps to make sure we get someone new.
            for ( int i = 0; i < 4; i++ )
            {
                target = Player.GetRandomPlayer();
                if (target != Player.m_localPlayer)
                {
                    choice = target;
                }
            }

            // Every pick was the local player, so let the request be tried again.
            if (choice == null) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    // The target's position is read when the queued action runs, not when the
                    // request arrived.
                    Player.m_localPlayer.TeleportTo(choice.transform.position, Quaternion.identity, false);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " teleported you to " + choice.name);
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse TPRandomToPlayer(ControlClient client, EffectRequest req)
        {
            // Needs at least one other player. Answer Retry otherwise.
            if (ZNet.instance.GetPlayerList().Count == 1) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            Player target = null;
            Player choice = null;

            for (int i = 0; i < 4; i++)
            {
                target = Player.GetRandomPlayer();
                if (target != Player.m_localPlayer)
                {
                    choice = target;
                }
            }

            if (choice == null) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    // Moves the chosen player to where the local player stands when the action
                    // runs.
                    choice.TeleportTo(Player.m_localPlayer.transform.position, Quaternion.identity, false);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " teleported " + choice.name + " to you");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse FullHealth(ControlClient client, EffectRequest req)
        {
            // Above 90% health, full health would change little. Answer Retry.
            if (Player.m_localPlayer.GetHealthPercentage() > 0.9f)
            {
                return new EffectResponse(req.ID, EffectStatus.Retry, "");
            }
            
            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    float maxHealth = Player.m_localPlayer.GetMaxHealth();
                    Player.m_localPlayer.SetHealth(maxHealth);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " gave you full health");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse LowHealth(ControlClient client, EffectRequest req)
        {
            // Below 20% health, draining is refused with Retry.
            if (Player.m_localPlayer.GetHealthPercentage() < 0.2f)
            {
                return new EffectResponse(req.ID, EffectStatus.Retry, "");
            }

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    // Leaves exactly 1 health, so the drain never kills on its own.
                    Player.m_localPlayer.SetHealth(1);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " drained your health");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse Invincibility(ControlClient client, EffectRequest req)
        {
            // Only one invincibility may run at a time. A second request gets Retry.
            if (TimedThread.isRunning(TimedType.INVINCIBILITY)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            // req.duration is in milliseconds. A null or non-positive value keeps the 30 second
            // default. Integer division drops the remainder, e.g. 45500 ms becomes 45 s and is
            // sent back as 45000 ms.
            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you invincible");

                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            // Only the message goes through the queue. The timed effect is owned by a TimedThread
            // on its own thread, which is started after the message is queued and is given the
            // duration in milliseconds.
            new Thread(new TimedThread(req.ID, TimedType.INVINCIBILITY, duration * 1000).Run).Start();
            // timeRemaining is reported in milliseconds, matching the duration handed to the
            // thread.
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse OHKO(ControlClient client, EffectRequest req)
        {
            // OHKO is refused while invincibility or another OHKO is running.
            if (TimedThread.isRunning(TimedType.INVINCIBILITY) || TimedThread.isRunning(TimedType.OHKO)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            
            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " activated OHKO");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.OHKO, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse HitPlayer(ControlClient client, EffectRequest req)
        {
            float health = Player.m_localPlayer.GetHealth();

            // At 8 health or less the hit would be too small or too risky. Answer Retry.
            if (health <= 8)
            {
                return new EffectResponse(req.ID, EffectStatus.Retry, "");
            }
            
            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    HitData hit = new HitData();
                    // Next(300, 400) gives 300 to 399, so the divider runs from 3.00 to 3.99.
                    float divider = ((float)Mod.rnd.Next(300, 400)) / 100;
                    // Uses health read when the request arrived, not when the action runs. E.g. 60
                    // health with a divider of 3.5 gives about 17 damage.
                    hit.m_damage.m_damage = health / divider;
                    hit.m_hitType = HitData.HitType.Self;
                    Player.m_localPlayer.Damage(hit);
                    // Shows the damage rounded down.
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, String.Format("{0} hit you for {1}", req.viewer, Math.Floor(hit.m_damage.m_damage)));
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse KillPlayer(ControlClient client, EffectRequest req)
        {

            EffectStatus status = EffectStatus.Success;
            string message = "";


            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    HitData hit = new HitData();
                    // Damage of self type large enough to kill the local player outright.
                    hit.m_damage.m_damage = 99999;
                    hit.m_hitType = HitData.HitType.Self;
                    Player.m_localPlayer.Damage(hit);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " killed you");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse InfiniteStamina(ControlClient client, EffectRequest req)
        {
            // Infinite and no stamina exclude each other. Either one running makes both Retry.
            if (TimedThread.isRunning(TimedType.INFINITESTAMINA) || TimedThread.isRunning(TimedType.NOSTAMINA)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " gave you infinite stamina");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.INFINITESTAMINA, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse NoStamina(ControlClient client, EffectRequest req)
        {
            if (TimedThread.isRunning(TimedType.INFINITESTAMINA) || TimedThread.isRunning(TimedType.NOSTAMINA)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " removed your stamina");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.NOSTAMINA, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse GiantPlayer(ControlClient client, EffectRequest req)
        {
            // Giant and tiny player exclude each other in the same way.
            if (TimedThread.isRunning(TimedType.GIANTPLAYER) || TimedThread.isRunning(TimedType.TINYPLAYER)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you giant");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.GIANTPLAYER, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse TinyPlayer(ControlClient client, EffectRequest req)
        {
            if (TimedThread.isRunning(TimedType.GIANTPLAYER) || TimedThread.isRunning(TimedType.TINYPLAYER)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you tiny");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.TINYPLAYER, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse FastPlayer(ControlClient client, EffectRequest req)
        {
            // Fast and slow player exclude each other.
            if (TimedThread.isRunning(TimedType.FASTPLAYER) || TimedThread.isRunning(TimedType.SLOWPLAYER)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you fast");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.FASTPLAYER, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse SlowPlayer(ControlClient client, EffectRequest req)
        {
            if (TimedThread.isRunning(TimedType.FASTPLAYER) || TimedThread.isRunning(TimedType.SLOWPLAYER)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you slow");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.SLOWPLAYER, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse SkipToDay(ControlClient client, EffectRequest req)
        {
            // Fraction of the current day from 0 to 1. Here 0.25 to 0.75 counts as daytime.
            float dayFraction = (float)getProperty(Mod.envMan, "m_smoothDayFraction");

            // Already day, so there is nothing to skip to. Answer Retry.
            if (dayFraction >= 0.25f && dayFraction <= 0.75f) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";
            string code = req.code;

            // Only the part after the first underscore is kept. A code ending in "_proxy" marks a
            // request made on another effect's behalf.
            if (code.Contains("_")) code = code.Split('_')[1];

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    double now = ZNet.instance.GetTimeSeconds();
                    // Shifts the current time back by 15% of a day length before asking for the
                    // day number, so the "next morning" is counted from that shifted point.
                    double shiftedTime = now - (Mod.envMan.m_dayLengthSec * 0.15f);
                    int day = Mod.envMan.GetDay(shiftedTime);
                    // Target is 200 seconds after the next morning starts, so the skip lands
                    // inside daytime rather than on its edge.
                    double targetTime = Mod.envMan.GetMorningStartSec(day + 1) + 200;

                    setProperty(Mod.envMan, "m_skipTime", true);
                    setProperty(Mod.envMan, "m_skipToTime", targetTime);
                    double diff = targetTime - now;
                    // The skip speed scales with the gap, so long and short skips take a similar
                    // span. E.g. a 2400 s gap gives a speed of 200.
                    setProperty(Mod.envMan, "m_timeSkipSpeed", diff / 12);

                    // Proxy requests skip the on-screen message.
                    if (code != "proxy") Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " skipped to day");

                });
            } 
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            

            // For proxy requests no response is built here. The caller gets null instead.
            if (code == "proxy") return null;
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse SkipToNight(ControlClient client, EffectRequest req)
        {
            float dayFraction = (float)getProperty(Mod.envMan, "m_smoothDayFraction");

            // Retry unless it is strictly daytime, the only case where skipping to night makes
            // sense.
            if (dayFraction <= 0.25f || dayFraction >= 0.75f) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";
            string code = req.code;

            if (code.Contains("_")) code = code.Split('_')[1];

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    double now = ZNet.instance.GetTimeSeconds();
                    double shiftedTime = now - (Mod.envMan.m_dayLengthSec * 0.15f);
                    int day = Mod.envMan.GetDay(shiftedTime);
                    // Target is 400 seconds before the next morning starts, so the skip ends while
                    // it is still night.
                    double targetTime = Mod.envMan.GetMorningStartSec(day + 1) - 400;

                    setProperty(Mod.envMan, "m_skipTime", true);
                    setProperty(Mod.envMan, "m_skipToTime", targetTime);
                    double diff = targetTime - now;
                    setProperty(Mod.envMan, "m_timeSkipSpeed", diff / 12);

                    if (code != "proxy") Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " skipped to night");

                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
           

            if (code == "proxy") return null;
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse KillNearbyEnemy(ControlClient client, EffectRequest req)
        {
            // Players, tamed creatures and the AnimalsVeg faction are never targeted; retry while
            // no other character is loaded.
            Func<Character, bool> isTarget = c => !c.IsPlayer() && !c.IsTamed() && c.m_faction != Character.Faction.AnimalsVeg;
            if (!Character.GetAllCharacters().Any(isTarget))
                return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";
            bool found = false;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    //this is so stupid, from https://stackoverflow.com/questions/25481930/how-do-you-sort-a-c-sharp-listt-randomly
                    List<Character> characters = Character.GetAllCharacters().OrderBy(x => rng.Next()).ToList();
                    string name = "";

                    foreach (Character character in characters)
                    {
                        // found stops further kills, but the loop still visits every character.
                        if (isTarget(character) && !found)
                        {
                            HitData hit = new HitData();
                            // Far above any creature's health, so one hit kills.
                            hit.m_damage.m_damage = 10000000000f;
                            character.Damage(hit);
                            name = character.name;
                            found = true;
                        }
                    }

                    if (!found) return;
                    char[] letters = name.ToCharArray();
                    char[] special = new char[] { 'a', 'e', 'i', 'o', 'u' };
                    string prefix = "a";

                    // Chooses "an" only for a lowercase vowel as the first letter of the prefab
                    // name.
                    if (special.Contains(letters[0])) prefix = "an";

                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " killed " + prefix + " " + name);

                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse KillAllEnemies(ControlClient client, EffectRequest req)
        {
            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    List<Character> characters = Character.GetAllCharacters();

                    foreach (Character character in characters)
                    {
                        // Same filter as KillNearbyEnemy, but without the found flag, so every
                        // match is hit.
                        if (!character.IsPlayer() && !character.IsTamed() && character.m_faction != Character.Faction.AnimalsVeg)
                        {
                            HitData hit = new HitData();
                            hit.m_damage.m_damage = 10000000000f;
                            character.Damage(hit);
                            string _ = character.name;
                        }
                    }

                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " killed all nearby enemies");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse FastEnemies(ControlClient client, EffectRequest req)
        {
            // Fast and slow enemies exclude each other.
            if (TimedThread.isRunning(TimedType.FASTENEMIES) || TimedThread.isRunning(TimedType.SLOWENEMIES)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made enemies fast");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.FASTENEMIES, duration * 1000).Run).Start();

            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse SlowEnemies(ControlClient client, EffectRequest req)
        {
            if (TimedThread.isRunning(TimedType.FASTENEMIES) || TimedThread.isRunning(TimedType.SLOWENEMIES)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            
            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made enemies slow");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.SLOWENEMIES, duration * 1000).Run).Start();

            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse GiantEnemies(ControlClient client, EffectRequest req)
        {
            // Giant and tiny enemies exclude each other.
            if (TimedThread.isRunning(TimedType.GIANTENEMIES) || TimedThread.isRunning(TimedType.TINYENEMIES)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made enemies giant");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.GIANTENEMIES, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse TinyEnemies(ControlClient client, EffectRequest req)
        {
            if (TimedThread.isRunning(TimedType.GIANTENEMIES) || TimedThread.isRunning(TimedType.TINYENEMIES)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            long duration = 30;

            if (req.duration > 0) duration = req.duration.Value / 1000;

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made enemies tiny");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            new Thread(new TimedThread(req.ID, TimedType.TINYENEMIES, duration * 1000).Run).Start();
            return new EffectResponse(req.ID, EffectStatus.Success, timeRemaining: duration * 1000);
        }

        public static EffectResponse GiveFoodEffect(ControlClient client, EffectRequest req)
        {
            List<Player.Food> m_foods = Player.m_localPlayer.GetFoods();

            // Three active foods counts as full here, so another food is answered with Retry. The
            // count is read now, not when the queued action runs.
            if (m_foods.Count == 3) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";
            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    string[] FoodNameList = new string[]
                    {
                        "BlackSoup",
                        "BloodPudding",
                        "Blueberries",
                        "BoarJerky",
                        "Bread",
                        "Carrot",
                        "CarrotSoup",
                        "Cloudberry",
                        "CookedBugMeat",
                        "CookedChickenMeat",
                        "CookedEgg",
                        "CookedHareMeat",
                        "CookedLoxMeat",
                        "CookedWolfMeat",
                        "DeerStew",
                        "Eyescream",
                        "FishAndBread",
                        "FishCooked",
                        "FishWraps",
                        "Honey",
                        "HoneyGlazedChicken",
                        "LoxPie",
                        "MeatPlatter",
                        "Mushroom",
                        "MushroomBlue",
                        "MushroomJotunPuffs",
                        "MushroomOmelette",
                        "MushroomYellow",
                        "NeckTailGrilled",
                        "Onion",
                        "OnionSoup",
                        "RoyalJelly",
                        "Salad",
                        "Sausages",
                        "SerpentStew",
                        "TurnipStew",
                        "WolfJerky",
                        "WolfMeatSkewer",
                        "YggdrasilPorridge"
                    };

                    // Only consumables whose prefab name is in FoodNameList are used. A name
                    // missing from the game's item database just drops out of the list.
                    List<ItemDrop> itemlist = (from x in ObjectDB.instance.GetAllItems(ItemDrop.ItemData.ItemType.Consumable, "")
                                               where FoodNameList.Contains(x.name)
                                               select x).ToList<ItemDrop>();
                    // Next's upper bound is exclusive, so every index from 0 to Count - 1 can be
                    // picked.
                    ItemDrop item = itemlist[Mod.rnd.Next(0, itemlist.Count)];
                    ItemDrop.ItemData itemData = item.m_itemData;
                    Player.Food food = new Player.Food();
                    food.m_name = item.name;
                    food.m_item = itemData;
                    // The new food entry copies the item's own burn time and stat values, as if it
                    // had been eaten.
                    food.m_time = itemData.m_shared.m_foodBurnTime;
                    food.m_health = itemData.m_shared.m_food;
                    food.m_stamina = itemData.m_shared.m_foodStamina;
                    food.m_eitr = itemData.m_shared.m_foodEitr;
                    m_foods.Add(food);

                    // m_foods came from GetFoods. It is written back into the private field and
                    // then refreshed with UpdateFood, so the new entry counts toward health and
                    // stamina right away.
                    setProperty(Player.m_localPlayer, "m_foods", m_foods);

                    callFunc(Player.m_localPlayer, "UpdateFood", new object[] { 0f, true });

                    string buffMessage = req.viewer + " fed you ";

                    if (itemData.m_shared.m_food > 0) buffMessage = buffMessage + " +" + itemData.m_shared.m_food + " $item_food_health ";
                    if (itemData.m_shared.m_foodStamina > 0) buffMessage = buffMessage + " +" + itemData.m_shared.m_foodStamina + " $item_food_stamina ";
                    if (itemData.m_shared.m_foodEitr > 0) buffMessage = buffMessage + " +" + itemData.m_shared.m_foodEitr + " $item_food_eitr ";

                    // Uses the first icon of the item for the centre message.
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, buffMessage, 0, itemData.m_shared.m_icons.First());
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse RemoveFoodEffect(ControlClient client, EffectRequest req)
        {
            // No active food, so there is nothing to remove. Answer Retry.
            if (Player.m_localPlayer.GetFoods().Count == 0) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.RemoveOneFood();
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " removed a food effect");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse RemoveAllFoodEffects(ControlClient client, EffectRequest req)
        {
            if (Player.m_localPlayer.GetFoods().Count == 0) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    Player.m_localPlayer.ClearFood();
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " removed all food effects");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse AddStatus(ControlClient client, EffectRequest req)
        {
            string choice = req.code;
            // req.code must have the form prefix_name. The part after the first underscore picks
            // the effect, and a code without an underscore throws here.
            choice = choice.Split('_')[1];

            SEMan seman = Player.m_localPlayer.GetSEMan();
            // Adding an effect the player already has would do nothing new. Answer Retry.
            if (choice == "wet" && seman.HaveStatusEffect(SEMan.s_statusEffectWet)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            if (choice == "rested" && seman.HaveStatusEffect(SEMan.s_statusEffectRested)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            if (choice == "poison") {
                if (seman.HaveStatusEffect(SEMan.s_statusEffectPoison)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
                // Below 10 health, poison is refused with Retry.
                if (Player.m_localPlayer.GetHealth() < 10) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            }

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                if (choice == "wet")
                {
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        seman.AddStatusEffect(SEMan.s_statusEffectWet, true);
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you wet");
                    });
                }
                if (choice == "rested")
                {
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        seman.AddStatusEffect(SEMan.s_statusEffectRested, true);
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " made you rested");
                    });
                }
                if (choice == "poison")
                {
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        SE_Poison se = seman.AddStatusEffect(SEMan.s_statusEffectPoison) as SE_Poison;
                        // Poison damage is half the health at the time the action runs, e.g. 80
                        // health gives 40 poison damage.
                        float damage = Player.m_localPlayer.GetHealth() / 2;
                        se.AddDamage(damage);
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " poisoned you");
                    });
                }
            } catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse RemoveStatus(ControlClient client, EffectRequest req)
        {
            string code = req.code;
            // Same prefix_name form as AddStatus. Retry below if the named effect is not active.
            code = code.Split('_')[1];

            SEMan seman = Player.m_localPlayer.GetSEMan();
            if (code == "wet" && !seman.HaveStatusEffect(SEMan.s_statusEffectWet)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            if (code == "rested" && !seman.HaveStatusEffect(SEMan.s_statusEffectRested)) return new EffectResponse(req.ID, EffectStatus.Retry, "");
            if (code == "poison" && !seman.HaveStatusEffect(SEMan.s_statusEffectPoison)) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                // Stays 0 if the code matched none of the three names, and then no entry is
                // matched in the loop below.
                int statusCode = 0;
                if (code == "wet") statusCode = SEMan.s_statusEffectWet;
                if (code == "rested") statusCode = SEMan.s_statusEffectRested;
                if (code == "poison") statusCode = SEMan.s_statusEffectPoison;

                Mod.ActionQueue.Enqueue(() =>
                {
                    // The status-effect list and its hash set are private to SEMan, so they are
                    // read by reflection and edited in place. Both are changed together so a hash
                    // is never left behind for an effect no longer in the list.
                    var list = (List<global::StatusEffect>)getProperty(seman, "m_statusEffects");
                    var hash = (HashSet<int>)getProperty(seman, "m_statusEffectsHashSet");

                    int count = list.Count;
                    // Walks backwards so removing an entry does not shift the next unvisited entry
                    // onto the current index and skip it.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        global::StatusEffect statusEffect = list[i];
                        if (statusEffect.NameHash() == statusCode)
                        {
                            // Stop runs before removal so the effect can undo its own changes
                            // while it is still registered.
                            statusEffect.Stop();
                            list.Remove(statusEffect);
                            hash.Remove(statusCode);
                        }
                    }

                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " removed your " + code);
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse Spawn(ControlClient client, EffectRequest req)
        {     
            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Dictionary<string, (string name, int min, int max, int distMin, int distMax)> prefabStats = new Dictionary<string, (string name, int min, int max, int distMin, int distMax)>()
                    {
                        //   prefab = { name, min, max, dist min, dist max }
                        { "Skeleton", ("skeleton", 1,2,2,6) },
                        { "Skeleton_Poison", ("rancid remains", 1,2,2,6) },
                        { "Abomination", ("an abomination",1,2,10,20) },
                        { "Bat", ("bats", 4,7,3,16) },
                        { "Boar", ("boars", 3,6,3,16) },
                        { "Deer", ("deer", 7,10,3,16) },
                        { "Draugr", ("draugr",1,2,2,6) },
                        { "Draugr_Elite", ("draugr elite",1,2,2,6) },
                        { "Greydwarf", ("greydwarf",1,2,2,6) },
                        { "Greydwarf_Elite", ("greydwarf brute",1,2,2,6) },
                        { "Greydwarf_Shaman", ("greydwarf shaman",1,2,2,6) },
                        { "Greyling", ("greylings",4,7,3,16) },
                        { "Hare", ("hares",9,12,3,16) },
                        { "Lox", ("a lox",1,2,10,16) },
                        { "StoneGolem", ("a stone golem",1,2,10,20) },
                        { "Surtling", ("surtlings",3,5,3,16) },
                        { "Troll", ("troll",1,2,10,20) },
                        { "Wolf", ("wolves",2,3,3,16) },
                        { "Fish", ("fish",9,12,1,12) }   
                    };

                string choice = req.code;
                choice = choice.Split('_')[1];

                // Some base names are replaced at random by one of their variants before the
                // lookup, so "Draugr" can become "Draugr_Elite".
                if (choice == "Draugr")
                {
                    string[] varieties = new string[] { "Draugr", "Draugr_Elite" };
                    choice = varieties[Mod.rnd.Next(varieties.Length)];
                }
                else if (choice == "Greydwarf")
                {
                    string[] varieties = new string[] { "Greydwarf", "Greydwarf_Elite", "Greydwarf_Shaman" };
                    choice = varieties[Mod.rnd.Next(varieties.Length)];
                }
                else if (choice == "Skeleton") 
                {
                    string[] varieties = new string[] { "Skeleton", "Skeleton_Poison" };
                    choice = varieties[Mod.rnd.Next(varieties.Length)];
                }

                if (choice == "Fish")
                {
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        string[] varieties = new string[] { "Fish1", "Fish2", "Fish3", "Fish4_cave", "Fish5", "Fish6", "Fish7", "Fish8", "Fish9" };
                        string prefab = "";
                        // Fish ignore their prefabStats row: 5 to 8 of them, each a random
                        // species.
                        int count = Mod.rnd.Next(5, 9);
                        for (int i = 0; i < count; i++)
                        {
                            prefab = varieties[Mod.rnd.Next(varieties.Length)];
                            GameObject gameObject = ZNetScene.instance.GetPrefab(prefab);
                            // Next(1,12) - 6 gives -5 to 5, so fish can land behind as well as in
                            // front of the player.
                            float dist = Mod.rnd.Next(1, 12) - 6;
                            // Fish appear 6 to 9 units overhead and fall.
                            float height = Mod.rnd.Next(6, 10);
                            UnityEngine.Object.Instantiate(gameObject, Player.m_localPlayer.transform.position + Player.m_localPlayer.transform.forward * dist + Vector3.up * height, Quaternion.identity);
                        }
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, String.Format("{0} spawned {1} fish", req.viewer, count));
                    });
                }
                else
                {
                    Mod.ActionQueue.Enqueue(() =>
                    {
                        // choice must be a key of prefabStats and a prefab name the scene knows.
                        // It is looked up only when the queued action runs.
                        GameObject gameObject = ZNetScene.instance.GetPrefab(choice);
                        // Random.Next excludes its upper bound, so the count runs from min to max
                        // - 1. A row of (1,2) always spawns one.
                        int count = Mod.rnd.Next(prefabStats[choice].min, prefabStats[choice].max);
                        for (int i = 0; i < count; i++)
                        {
                            // Distance ahead of the player also excludes the max, e.g. (2,6) gives
                            // 2 to 5 units.
                            float dist = Mod.rnd.Next(prefabStats[choice].distMin, prefabStats[choice].distMax);
                            UnityEngine.Object.Instantiate(gameObject, Player.m_localPlayer.transform.position + Player.m_localPlayer.transform.forward * dist + Vector3.up, Quaternion.identity);
                        }
                        Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, String.Format("{0} spawned {1} {2}", req.viewer, count, choice));
                    });
                }
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }

            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse RaiseSkills(ControlClient client, EffectRequest req)
        {
            Skills skills = Player.m_localPlayer.GetSkills();
            
            // Above a total of 2000 skill, raising is refused with Retry.
            if (skills.GetTotalSkill() > 2000) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    skills.CheatRaiseSkill("all", 1, true);
                    Player.m_localPlayer.OnSkillLevelup(Skills.SkillType.All, 1);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " raised all your skills");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        public static EffectResponse LowerSkills(ControlClient client, EffectRequest req)
        {
            Skills skills = Player.m_localPlayer.GetSkills();
            float totalSkills = skills.GetTotalSkill();
            
            // Below a total of 40 there is too little left to lower. Answer Retry.
            if (totalSkills < 40) return new EffectResponse(req.ID, EffectStatus.Retry, "");

            EffectStatus status = EffectStatus.Success;
            string message = "";

            try
            {
                Mod.ActionQueue.Enqueue(() =>
                {
                    // The factor is 15 / total skill. E.g. a total of 300 gives 0.05. The Retry
                    // under 40 keeps it at or below 0.375. The total is read when the request
                    // arrives.
                    skills.LowerAllSkills(1 / (totalSkills / 15));
                    Player.m_localPlayer.OnSkillLevelup(Skills.SkillType.All, 1);
                    Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, req.viewer + " lowered all your skills");
                });
            }
            catch (Exception e)
            {
                Mod.mls.LogInfo(string.Format("PriroTia Error: {0}", e));
            }
            
            return new EffectResponse(req.ID, status, message);
        }

        //Function that sets a private member
        public static void setProperty(object target, string fieldName, object val)
        {
            // Reflection helper that writes a non-public instance field declared on the runtime
            // type of target. GetField returns null when no field of that name exists, so a renamed
            // field ends in a NullReferenceException on the next line. A private field declared
            // only on a base class is not found this way.
            FieldInfo info = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            info.SetValue(target, val);
        }

        public static object getProperty(object target, string fieldName)
        {
            // Same lookup as setProperty. The caller casts the result, so the field's runtime type
            // must match the cast it uses: float for m_smoothDayFraction, List<StatusEffect> and
            // HashSet<int> for the status-effect fields.
            FieldInfo info = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            return info.GetValue(target);
        }

        //Setting a property of a property
        public static void setSubProperty(object target, string fieldName, string nestedFieldName, object val)
        {
            FieldInfo info = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            object sub = info.GetValue(target);
            FieldInfo nestedField = sub.GetType().GetField(nestedFieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            nestedField.SetValue(sub, val);
        }

        public static void callSubFunc(object target, string fieldName, string methodName, object val)
        {
            callSubFunc(target, fieldName, methodName, new object[] { val });
        }

        public static void callSubFunc(object target, string fieldName, string methodName, object[] args)
        {
            FieldInfo info = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
            object sub = info.GetValue(target);
            var method = sub.GetType().GetMethod(methodName, BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            method.Invoke(sub, args);
        }

        //Having to use a bunch of types probably isn't the best way to do this
        public static void callFunc(object target, string methodName, object val)
        {
            callFunc(target, methodName, new object[] { val });
        }

        public static void callFunc(object target, string methodName, object[] args)
        {
            // Finds a non-public instance method by name only. If the type has several overloads
            // of that name, GetMethod throws AmbiguousMatchException, and a missing method gives a
            // null reference. The array must match the parameter list in count and type, e.g.
            // UpdateFood is called with (0f, true).
            target.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static object callAndReturnFunc(object target, string methodName, object val)
        {
            return callAndReturnFunc(target, methodName, new object[] { val });
        }

        public static object callAndReturnFunc(object target, string methodName, object[] args)
        {
            // Same lookup as callFunc, but hands back what Invoke returns. A value-type result
            // comes back boxed, and a void method returns null.
            return target.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
    }
}
