/*
 * Groups three input actions in an InControl action set, each created under its own name with no
 * bindings attached here.
 */
using InControl;

namespace TransitionMod
{
    public class URMPlayerActions : PlayerActionSet
    {
        public PlayerAction Respawn;
        public PlayerAction QuickRestart;
        public PlayerAction CustomSpawn;

        public URMPlayerActions()
        {
            this.Respawn = this.CreatePlayerAction("Respawn");
            this.QuickRestart = this.CreatePlayerAction("QuickRestart");
            this.CustomSpawn = this.CreatePlayerAction("CustomSpawn");
        }
    }
}
