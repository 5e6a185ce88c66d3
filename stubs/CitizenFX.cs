// Stand-in for CitizenFX.Core, the FiveM client runtime (a game host, not rebuilt here): the types,
// game clock, frame loop and natives that the callout and the fire replacement use, so they run outside the game.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CitizenFX.Core
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public enum WeaponHash { FireExtinguisher }
    public enum BlipColor { Yellow }
    public enum BlipSprite { BigCircle }

    public class Ped
    {
        public WeaponCollection Weapons { get; } = new WeaponCollection();
    }

    public class WeaponCollection
    {
        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded) =>
            Console.WriteLine($"Player now carries {weapon}, {ammo} rounds" + (equipNow ? ", equipped" : ""));
    }

    public static class Debug
    {
        public static void WriteLine(string message) => Console.WriteLine(message);
    }

    public abstract class BaseScript
    {
        static long clock; // game milliseconds
        static readonly List<(long Due, Action Resume)> waiting = new List<(long, Action)>();

        /// <summary>Game milliseconds per real millisecond; the host sets it.</summary>
        public static double Speed { get; set; } = 1;

        /// <summary>
        /// Unlike CitizenFX, where Delay returns a Task, this stub returns an awaiter whose
        /// continuation runs only when RunFor moves the game clock past its due time.
        /// </summary>
        protected static Wait Delay(int ms) => new Wait(clock + ms);

        /// <summary>The host's frame loop: runs the game for ms game milliseconds, resuming due Delay callers in due order on this thread.</summary>
        public static void RunFor(int ms)
        {
            long end = clock + ms;
            var frame = Stopwatch.StartNew();
            while (clock < end)
            {
                Thread.Sleep(1);
                clock = Math.Min(end, clock + (long)(Math.Min(frame.Elapsed.TotalMilliseconds, 1) * Speed));
                frame.Restart();
                foreach (var due in waiting.Where(w => w.Due <= clock).OrderBy(w => w.Due).ToList())
                {
                    waiting.Remove(due);
                    due.Resume();
                }
            }
        }

        /// <summary>Starts a new game: clock at 0, nothing waiting, no fire burning.</summary>
        public static void NewGame()
        {
            clock = 0;
            waiting.Clear();
            Native.API.Fires.Clear();
        }

        public sealed class Wait : INotifyCompletion
        {
            readonly long due;

            internal Wait(long due) { this.due = due; }

            public Wait GetAwaiter() => this;
            public bool IsCompleted => false;
            public void OnCompleted(Action resume) => waiting.Add((due, resume));
            public void GetResult() { }
        }
    }
}

namespace CitizenFX.Core.Native
{
    public static class API
    {
        internal static readonly Dictionary<int, Vector3> Fires = new Dictionary<int, Vector3>(); // the world's burning fires by handle
        static int lastHandle;
        static string subtitle;

        public static void BeginTextCommandPrint(string format) => subtitle = "";
        public static void AddTextComponentSubstringPlayerName(string text) => subtitle += text;
        public static void EndTextCommandPrint(int duration, bool drawImmediately) => Console.WriteLine($"Subtitle ({duration} ms): {subtitle}");

        /// <summary>
        /// The stub records only a position and ignores maxChildren and isGasFire, so a fire never
        /// grows or spreads, unlike the game's native.
        /// </summary>
        public static int StartScriptFire(float x, float y, float z, int maxChildren, bool isGasFire)
        {
            Fires[++lastHandle] = new Vector3(x, y, z);
            return lastHandle;
        }

        public static void RemoveScriptFire(int handle) => Fires.Remove(handle);

        public static void StopFireInRange(float x, float y, float z, float radius)
        {
            foreach (var handle in InRange(x, y, z, radius).ToList()) Fires.Remove(handle);
        }

        public static int GetNumberOfFiresInRange(float x, float y, float z, float radius) => InRange(x, y, z, radius).Count();

        /// <summary>
        /// In this stub an explosion only prints a line and does no damage, unlike the game's
        /// AddExplosion.
        /// </summary>
        public static void AddExplosion(float x, float y, float z, int explosionType, float damageScale, bool isAudible, bool isInvisible, float cameraShake) =>
            Console.WriteLine($"Explosion at {new Vector3(x, y, z)}");

        static IEnumerable<int> InRange(float x, float y, float z, float radius) =>
            Fires.Where(f => Vector3.Distance(f.Value, new Vector3(x, y, z)) <= radius).Select(f => f.Key);
    }
}
