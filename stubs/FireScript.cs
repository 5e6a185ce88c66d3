// Replacement for FireScript.Fire, the fire of a separate fire script that no registry serves: each Fire is
// one script fire in the game's world list, burning until a player puts it out or it is removed.
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

namespace FireScript
{
    public class Fire
    {
        readonly int maxFlames;
        readonly bool gas;
        readonly bool explosion;
        int handle;

        public Vector3 Position { get; }
        public bool Active { get; private set; }

        public Fire(Vector3 position, int maxFlames, bool gas, int maxSpreadDistance, bool explosion)
        {
            Position = position;
            this.maxFlames = maxFlames;
            this.gas = gas;
            this.explosion = explosion;
        }

        public void Start()
        {
            if (explosion) AddExplosion(Position.X, Position.Y, Position.Z, 0, 1f, true, false, 1f);
            handle = StartScriptFire(Position.X, Position.Y, Position.Z, maxFlames, gas);
            Active = true;
        }

        /// <summary>Marks the fire inactive once nothing burns at its position any more.</summary>
        public void Manage()
        {
            if (GetNumberOfFiresInRange(Position.X, Position.Y, Position.Z, 1f) == 0) Active = false;
        }

        public void Remove(bool instant)
        {
            RemoveScriptFire(handle);
            Active = false;
        }
    }
}
