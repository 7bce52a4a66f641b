/*
 * Treats every child of the scene object named "letters" as a collectible, draws a collected
 * count, and counts a grab only after the rider lands. A touch calls LetterCollected, which
 * restarts a coroutine that checks once per fixed step. The check ends when the rider is grounded
 * (count and hide the letter), bails (drop it) or three seconds pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TransitionMod
{
    internal class CollectibleLetters : MonoBehaviour
    {
        private List<CollectibleLetter> letters = new List<CollectibleLetter>();
        private int lettersCollected = 0;

        private float checkTime = 0;

        public static CollectibleLetters instance;
        void Start()
        {
            // Letters reach this collector through this static, so it must be set before any
            // touch.
            instance = this;

            GameObject letterParent = GameObject.Find("letters");
            foreach (Transform child in letterParent.transform)
            {
                CollectibleLetter letter = child.gameObject.GetComponent<CollectibleLetter>();
                // Children without the component get one added, so each child counts toward the
                // total.
                if (letter == null)
                    letter = child.gameObject.AddComponent<CollectibleLetter>();
                letters.Add(letter);
            }
        }

        void OnGUI()
        {
            GUI.Label(new Rect(Screen.width - 150, 50, 150, 20), "Letters collected: " + lettersCollected + "/" + letters.Count);
        }

        Transform player;
        CollectibleLetter letterToCollect = null;

        /// <summary>
        /// A new grab replaces any pending letter, stops the checks already running and starts one
        /// with a fresh 3 second window for the newest letter.
        /// </summary>
        public void LetterCollected(CollectibleLetter letter, Transform _player)
        {
            letterToCollect = letter;
            player = _player;
            checkTime = 0;
            StopCoroutine("CheckLanding");
            StartCoroutine("CheckLanding");
        }

        System.Collections.IEnumerator CheckLanding()
        {
            // Each pass follows one fixed-step wait, so the sum tracks physics time: at a 0.02 s
            // step, the pass after the 150th is past 3.
            checkTime += Time.fixedDeltaTime;
            if (checkTime > 3) yield break;

            if (player != null && letterToCollect != null)
            {
                if (Utilities.instance.isInAir() == false)
                {
                    lettersCollected += 1;
                    letterToCollect.gameObject.SetActive(false);
                    letterToCollect = null;
                    yield break;
                }

                if (Utilities.instance.isBailed() == true)
                {
                    letterToCollect = null;
                    yield break;
                }
            }
            yield return new WaitForFixedUpdate();

            // Each pass starts the next by name, so the StopCoroutine("CheckLanding") in
            // LetterCollected can end the chain.
            StartCoroutine("CheckLanding");
        }



    }
}
