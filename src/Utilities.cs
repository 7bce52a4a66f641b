using UnityEngine;

namespace TransitionMod
{
    /// <summary>
    /// Singleton on the mod's shared object that answers questions about riders.
    /// </summary>
    public class Utilities : MonoBehaviour
    {
        public static Utilities instance;

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// A rider is in the air when none of its wheels is grounded.
        /// </summary>
        public bool isInAir(Transform player)
        {
            foreach (Wheel wheel in player.GetComponentsInChildren<Wheel>())
            {
                if (wheel.grounded)
                    return false;
            }
            return true;
        }

        public bool isBailed(Cyclist cyclist)
        {
            return cyclist.bailed;
        }

        /// <summary>
        /// The same questions for the local rider.
        /// </summary>
        public bool isInAir()
        {
            return isInAir(GameObject.Find("Player_Human").transform);
        }

        public bool isBailed()
        {
            return isBailed(GameObject.Find("Player_Human").GetComponent<Cyclist>());
        }

        public void AddGameModifierAllPlayers(string modifiers)
        {
            foreach (Cyclist cyclist in FindObjectsOfType<Cyclist>())
                cyclist.AddGameModifiers(modifiers);
        }
    }
}
