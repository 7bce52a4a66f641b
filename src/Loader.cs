/*
 * Builds the mod's runtime objects. Load first destroys any earlier Utilities host, so a repeat
 * load starts with a single host. It then creates a new host with Utilities, gives each child of
 * "quarters" a QuarterPipe that carries its preferred axes, and adds CollectibleLetters last.
 * Unload and _unload both destroy the host from the latest Load.
 */
using System;
using System.Reflection;
using ModTool.Interface;
using UnityEngine;

namespace TransitionMod
{
    public class Loader : ModBehaviour
    {
        public static GameObject gameObject;

        public static void Load()
        {
            Debug.Log("MODLOADER START");

            // Only the Utilities host is removed here; QuarterPipe components from an earlier load
            // stay on the pipes and are reused below.
            var utilsExist = FindObjectOfType<Utilities>();
            if (utilsExist != null)
            {
                Debug.Log("Mod was already loaded, unloading...");
                UnityEngine.Object.Destroy(utilsExist.gameObject);
            }

            gameObject = new GameObject();
            gameObject.AddComponent<Utilities>();


            // Copies preferredX and preferredZ through reflection from the first component whose
            // name contains "QuarterVariables" onto the child's QuarterPipe, which an earlier load
            // may have added already. Children without one get no QuarterPipe. Both fields must be
            // floats, or the cast throws.
            GameObject pipeParent = GameObject.Find("quarters");
            foreach (Transform child in pipeParent.transform)
            {
                foreach (Component component in child.GetComponents<Component>())
                {
                    if (component.ToString().Contains("QuarterVariables"))
                    {
                        float preferredX = (float)component.GetType().GetField("preferredX").GetValue(component);
                        float preferredZ = (float)component.GetType().GetField("preferredZ").GetValue(component);

                        QuarterPipe pipe = child.gameObject.GetComponent<QuarterPipe>();
                        if (pipe == null)
                            pipe = child.gameObject.AddComponent<QuarterPipe>();
                        pipe.preferredX = preferredX;
                        pipe.preferredZ = preferredZ;

                        Debug.Log("Found " + child);
                        break;
                    }
                }
            }

            // Added after the pipes are set up; its Start then gathers the letters and sets the
            // static instance.
            gameObject.AddComponent<CollectibleLetters>();

            Debug.Log("Jane Doe's Transition Mod loaded successfully!");
            
        }

        public static void Unload()
        {
            // Destroying the host removes its Utilities and CollectibleLetters with it.
            UnityEngine.Object.Destroy(gameObject);
        }

        public static void _unload()
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
