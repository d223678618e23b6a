/*
 * Applies and undoes the game changes of timed effects and keeps their shared countdown. Each
 * TimedThread adds itself to the locked static threads list when constructed, so isRunning,
 * tickTime, addTime and unPause see it at once. tickTime lowers remaining for every unpaused
 * entry, addTime marks entries paused and unPause resumes them, each reporting the change once
 * through ControlClient. Run blocks its own thread until remaining reaches zero, then leaves the
 * list, queues Timed.removeEffect for the game thread and reports Finished. Timed.tick must have
 * run at least once before removeEffect has anything to undo.
 */
using System.Collections.Generic;
using System.Threading;
using ConnectorLib.JSON;
using UnityEngine;

namespace BepinControl
{
    public enum TimedType
    {
        INVINCIBILITY, OHKO, INFINITESTAMINA, NOSTAMINA, GIANTPLAYER, TINYPLAYER,
        FASTPLAYER, SLOWPLAYER, FASTENEMIES, SLOWENEMIES, GIANTENEMIES, TINYENEMIES,
        INVINCIBLE, KILL, SPEED, SLOW, PITCH, PRAISE, ANTI_GRAVITY, DISABLE_INPUT, DISABLE_CROUCH, FEATHER, INFINITE_STAMINA
    }

    /// <summary>
    /// The game change of one timed effect. tick runs on the game thread each frame: the first
    /// tick applies the change, later ticks hold it; removeEffect undoes it.
    /// </summary>
    public class Timed
    {
        public readonly TimedType type;
        private bool applied;
        private float oldHealth, oldStamina;
        private readonly List<(Character, Vector3, float, float)> changed = new List<(Character, Vector3, float, float)>();

        public Timed(TimedType type) => this.type = type;

        public void tick()
        {
            Player player = Player.m_localPlayer;
            if (!applied)
            {
                applied = true;
                oldHealth = player.GetHealth();
                oldStamina = player.m_stamina;
                // This relies on the enum order: FASTENEMIES and every type declared after it,
                // INVINCIBLE through INFINITE_STAMINA included, count as enemy types.
                bool enemies = type >= TimedType.FASTENEMIES;
                // For example, FASTPLAYER gives 2, SLOWENEMIES gives 0.5, and OHKO gives 1, which
                // leaves speed unchanged.
                float speed = type == TimedType.FASTPLAYER || type == TimedType.FASTENEMIES ? 2f : type == TimedType.SLOWPLAYER || type == TimedType.SLOWENEMIES ? 0.5f : 1f;
                float size = type == TimedType.GIANTPLAYER || type == TimedType.GIANTENEMIES ? 2f : type == TimedType.TINYPLAYER || type == TimedType.TINYENEMIES ? 0.5f : 1f;
                foreach (Character c in Character.GetAllCharacters())
                {
                    // The loop touches nothing when neither speed nor size changes; enemy types
                    // skip every player, and player types skip everyone except the local player.
                    if ((speed == 1f && size == 1f) || (enemies ? c.IsPlayer() : c != player)) continue;
                    // The original scale and speeds are saved before the change, so removeEffect
                    // restores exact values rather than dividing by the factor.
                    changed.Add((c, c.transform.localScale, c.m_walkSpeed, c.m_runSpeed));
                    c.m_walkSpeed *= speed;
                    c.m_runSpeed *= speed;
                    c.transform.localScale *= size;
                }
            }
            // These run on every tick, not just the first, so the state is held even if the game
            // changes it between frames.
            if (type == TimedType.INVINCIBILITY) player.SetHealth(player.GetMaxHealth());
            if (type == TimedType.OHKO && player.GetHealth() > 1) player.SetHealth(1);
            if (type == TimedType.INFINITESTAMINA) player.m_stamina = player.m_maxStamina;
            if (type == TimedType.NOSTAMINA) player.m_stamina = 0;
        }

        public void removeEffect()
        {
            // An effect that never ticked saved no old values and changed no characters, so there
            // is nothing to restore.
            if (!applied) return;
            Player player = Player.m_localPlayer;
            // The old health is restored only while the player is alive, so the player is not
            // revived.
            if (type == TimedType.OHKO && player.GetHealth() > 0) player.SetHealth(oldHealth);
            if (type == TimedType.NOSTAMINA) player.m_stamina = oldStamina;
            foreach ((Character c, Vector3 scale, float walk, float run) in changed)
            {
                c.transform.localScale = scale;
                c.m_walkSpeed = walk;
                c.m_runSpeed = run;
            }
        }
    }

    /// <summary>
    /// Runs one timed effect: listed in threads from its creation, counted down by tickTime, held
    /// by addTime while the game is not ready, and on its end undone and reported Finished.
    /// </summary>
    public class TimedThread
    {
        public static readonly List<TimedThread> threads = new List<TimedThread>();

        public readonly Timed effect;
        public readonly uint id;
        public long remaining;
        public bool paused;

        public TimedThread(uint id, TimedType type, long duration)
        {
            this.id = id;
            effect = new Timed(type);
            remaining = duration;
            // The entry is listed before Run starts, so ticks and pauses already reach it.
            lock (threads) threads.Add(this);
        }

        public static bool isRunning(TimedType type)
        {
            lock (threads) return threads.Exists(t => t.effect.type == type);
        }

        /// <summary>The game is not ready: the effects keep their time and report Paused once.</summary>
        public static void addTime(int duration)
        {
            lock (threads)
                foreach (TimedThread thread in threads)
                    if (!thread.paused)
                    {
                        thread.paused = true;
                        // The paused flag makes Paused go out only once per pause, however often
                        // addTime is called, and it carries the time left.
                        ControlClient.Instance.Send(new EffectResponse(thread.id, EffectStatus.Paused, null, thread.remaining));
                    }
        }

        public static void unPause()
        {
            lock (threads)
                foreach (TimedThread thread in threads)
                    if (thread.paused)
                    {
                        thread.paused = false;
                        ControlClient.Instance.Send(new EffectResponse(thread.id, EffectStatus.Resumed, null, thread.remaining));
                    }
        }

        public static void tickTime(int duration)
        {
            lock (threads)
                foreach (TimedThread thread in threads)
                    if (!thread.paused) thread.remaining -= duration;
        }

        public void Run()
        {
            while (Interlocked.Read(ref remaining) > 0) Thread.Sleep(50);
            lock (threads) threads.Remove(this);
            // The undo touches game objects, so it is queued for the game thread instead of
            // running on this thread.
            Mod.ActionQueue.Enqueue(effect.removeEffect);
            ControlClient.Instance.Send(new EffectResponse(id, EffectStatus.Finished));
        }
    }
}
