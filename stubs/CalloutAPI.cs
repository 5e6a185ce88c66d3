// Stand-in for CalloutAPI, the FivePD callout host (a host program, not rebuilt here): the base class and
// attribute that a callout is built on, and the logged-in player's data that the host hands it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CitizenFX.Core;

namespace CalloutAPI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CalloutPropertiesAttribute : Attribute
    {
        public string Name { get; }
        public string Author { get; }
        public string Version { get; }
        public Callout.Probability Probability { get; }

        public CalloutPropertiesAttribute(string name, string author, string version, Callout.Probability probability)
        {
            Name = name;
            Author = author;
            Version = version;
            Probability = probability;
        }
    }

    public class PlayerData
    {
        public string Department { get; set; }
        public string Callsign { get; set; }
    }

    public abstract class Callout : BaseScript
    {
        public enum Probability { Low }

        /// <summary>The logged-in player's data; the host sets it.</summary>
        public static PlayerData LoggedInPlayer { get; set; } = new PlayerData();

        public string ShortName { get; set; }
        public string CalloutDescription { get; set; }
        public int ResponseCode { get; set; }
        public float StartDistance { get; set; }
        public Vector3 Location { get; private set; }
        public List<Ped> AssignedPlayers { get; } = new List<Ped>();

        public abstract Task Init();

        public virtual void OnStart(Ped player) => AssignedPlayers.Add(player);

        public virtual void OnCancelBefore() { }

        protected void InitBase(Vector3 location) => Location = location;

        protected void OnAccept(float radius, BlipColor color, BlipSprite sprite, int alpha) =>
            Console.WriteLine($"Area marked: {radius} m around {Location}, {color} {sprite}, alpha {alpha}");

        protected PlayerData GetPlayerData() => LoggedInPlayer;
    }
}
