/*
 * Trigger on each quarter pipe that hands riders to their QuarterManager. On a human or networked
 * root's first touch, it adds a child manager object, records it in the map shared by all pipes
 * and applies a modifier to all players. Every touch then reports this pipe to that manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TransitionMod
{
    public class QuarterPipe : MonoBehaviour
    {
        public static Dictionary<Transform, GameObject> players = new Dictionary<Transform, GameObject>();

        public float preferredX;
        public float preferredZ;

        private void OnTriggerEnter(Collider other)
        {
            var root = other.transform.root;
            if (root.name == "Player_Human" || root.name == "Player_Networked")
            {
                if (!players.ContainsKey(root))
                {
                    // Only the human root becomes the player whose stats are drawn.
                    if (root.name == "Player_Human")
                        QuarterManager.mainPlayer = root;

                    GameObject managerObject = new GameObject("QUARTERMANAGER");
                    managerObject.transform.SetParent(root);
                    QuarterManager manager = managerObject.AddComponent<QuarterManager>();
                    manager.Initialize(root);
                    players.Add(root, managerObject);

                    Utilities.instance.AddGameModifierAllPlayers(GameModifiers.gameModifiers2);
                    Debug.Log("ADDED PLAYER " + manager);
                }

                QuarterManager qm = players[root].GetComponent<QuarterManager>();
                if (qm != null)
                {
                    // A touch by the collider named Bike refreshes the manager's references.
                    if (other.transform.name == "Bike")
                    {
                        qm.Initialize(root);
                    }

                    qm.HitTrigger(this);
                }
            }
        }
    }
}
