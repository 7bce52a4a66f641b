/*
 * Spins the pickup about its local y axis each physics step and reports a touch by the human
 * player to the shared collector.
 */
using UnityEngine;

namespace TransitionMod
{
    internal class CollectibleLetter : MonoBehaviour
    {
        float rotationSpeed = 60;
        void FixedUpdate()
        {
            Vector3 newRotation = this.gameObject.transform.localEulerAngles;
            // 60 degrees per second, scaled by the fixed step.
            newRotation.y += rotationSpeed * Time.fixedDeltaTime;
            this.gameObject.transform.localEulerAngles = newRotation;
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.transform.root.name == "Player_Human")
                CollectibleLetters.instance.LetterCollected(this, other.transform.root);

        }

    }
}
