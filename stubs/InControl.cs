// Stand-in for the InControl input library, which no registry serves: a set that keeps the named
// actions it makes, without bindings.
using System.Collections.Generic;

namespace InControl
{
    public class PlayerAction
    {
        public string Name { get; }

        public PlayerAction(string name)
        {
            Name = name;
        }
    }

    public class PlayerActionSet
    {
        public List<PlayerAction> Actions { get; } = new List<PlayerAction>();

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            Actions.Add(action);
            return action;
        }
    }
}
