/*
 * Runs per rider and is attached by a QuarterPipe trigger. Each fixed step it tracks whether the
 * rider is airborne and records jump heights on landing. While a pipe is active, it gives early
 * boosts and then pulls the rider's x or z position and velocity toward that pipe's preferred
 * line. HitTrigger sets the active pipe, and landing or bailing clears it. Initialize must fill
 * the rider, rigidbody, cyclist, vehicle and back wheel before FixedUpdate uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TransitionMod
{
    public class QuarterManager : MonoBehaviour
    {
        public static List<QuarterPipe> quarterPipes = new List<QuarterPipe>();

        public QuarterPipe activeQuarter = null;
        int framecount = 0;
        /// <summary>
        /// Holds only the first pipe entered since the rider was last grounded, so its count is 0
        /// or 1; the hop boost needs exactly 1.
        /// </summary>
        private List<QuarterPipe> triggersEntered = new List<QuarterPipe>();

        public void Initialize(Transform _player)
        {
            player = _player;
            rigidbody = this.player.gameObject.GetComponent<Rigidbody>();
            cyclist = this.player.gameObject.GetComponent<Cyclist>();
            vehicle = this.player.gameObject.GetComponent<Vehicle>();

            // The last wheel whose name contains "back" is kept.
            Wheel[] wheels = player.GetComponentsInChildren<Wheel>();
            foreach (Wheel wheel in wheels)
            {
                if(wheel.ToString().Contains("back"))
                    backWheel = wheel;
            }
        }

        public static Transform mainPlayer;

        public Transform player;
        public Rigidbody rigidbody;
        public Cyclist cyclist;
        public Vehicle vehicle;
        public Wheel backWheel;

        Vector3 boostVec;
        Vector3 jumpPosition;

        bool boostedJump = false;
        bool boostedOver = false;
        bool isInAir = false;
        List<float> jumpHeights = new List<float>();
        float avgJumpHeight = 0;
        float maxJumpHeight = 0;
        float jumpHeight = 0;

        void OnGUI()
        {
            if (this.player != QuarterManager.mainPlayer) return;
            GUI.Label(new Rect(10, 50, 300, 20), "Height: " + jumpHeight.ToString("0.0") + "m Max: " + maxJumpHeight.ToString("0.0") + "m Avg: " + avgJumpHeight.ToString("0.0") + "m");
        }

        public void HitTrigger(QuarterPipe quarter)
        {
            if (activeQuarter == null)
            {
                triggersEntered.Add(quarter);
                activeQuarter = quarter;
                return;
            }
            else
            {
                // Re-entering the active or the first pipe changes nothing; a different pipe
                // becomes the target line without being recorded.
                if (activeQuarter == quarter || triggersEntered.Contains(quarter))
                    return;

                activeQuarter = quarter;
                return;
            }
        }

        void FixedUpdate()
        {
            if (player.gameObject == null || cyclist == null)
            {
                return;
            }

            try
            {
                // Grounded and bailed are treated alike: both end the jump and clear the pipe
                // state.
                if (Utilities.instance.isInAir(player) == false || Utilities.instance.isBailed(cyclist))
                {
                    if (isInAir)
                    {
                        isInAir = false;
                        boostedJump = false;

                        // Jumps under 0.5 stay out of the average but can still set the maximum;
                        // the average is taken before trimming, so it can span 61 jumps.
                        if (jumpHeight >= 0.5f)
                        {
                            jumpHeights.Add(jumpHeight);
                            avgJumpHeight = jumpHeights.Average();
                            if (jumpHeights.Count > 60)
                                jumpHeights.RemoveAt(0);
                        }
                        if (jumpHeight > maxJumpHeight)
                            maxJumpHeight = jumpHeight;
                    }

                    // Captured on every grounded step, so the push over the lip uses the flattened
                    // heading at takeoff.
                    boostVec = vehicle.groundSpace.forward;
                    boostVec.y = 0;

                    activeQuarter = null;
                    boostedOver = false;
                    triggersEntered.Clear();
                }
                else
                {
                    if (!isInAir)
                    {
                        framecount = 0;
                        isInAir = true;
                        jumpHeight = 0;
                        jumpPosition = player.position;
                    }
                    else
                    {
                        // Half the rise above takeoff: rising 3 units reads as 1.5.
                        float height = (player.position.y - jumpPosition.y) / 2;
                        if (height > jumpHeight)
                            jumpHeight = height;
                    }
                    framecount++;
                }

                if (activeQuarter == null) return;

                // The first 15 air steps form the boost window.
                if (framecount <= 15)
                {
                    if (boostedJump == false && triggersEntered.Count == 1)
                    {
                        if (cyclist.bunnyHopState >= 0.5f)
                        {
                            // Reads a back-wheel vector through reflection; the boost needs that
                            // vector more than 45 degrees from up while the bike's forward stays
                            // within 45 degrees of up.
                            Vector3 wheelAxis = (Vector3)backWheel.GetType().GetProperty("q`idcOb").GetValue(backWheel, null);
                            float wheelAngle = Vector3.Angle(wheelAxis, Vector3.up);
                            float bikeAngle = Vector3.Angle(vehicle.transform.forward, Vector3.up);

                            if (wheelAngle > 45 && bikeAngle < 45)
                            {
                                // Adds 3 units of speed along the current travel direction, once
                                // per jump.
                                rigidbody.AddForce(rigidbody.velocity.normalized * 3, ForceMode.VelocityChange);
                                boostedJump = true;
                            }
                        }
                    }

                    if (framecount > 0)
                    {
                        if (boostedOver == false)
                        {
                            // The sign of a reflected speed picks the push: positive pushes 2.5
                            // along boostVec, negative against it, and zero retries next step
                            // while the window lasts.
                            float speed = (float)vehicle.GetType().GetProperty("zsEdyM}").GetValue(vehicle, null);
                            if (speed > 0)
                            {
                                rigidbody.AddForce(boostVec * 2.5f, ForceMode.VelocityChange);
                                boostedOver = true;
                            }
                            else if (speed < 0)
                            {
                                rigidbody.AddForce(boostVec * -2.5f, ForceMode.VelocityChange);
                                boostedOver = true;
                            }
                        }
                    }
                }


                if (framecount < 10) return;

                // Landing prediction is reset at three set points in the air time.
                if (framecount == 30 || framecount == 120 || framecount == 240)
                    cyclist.ResetLandingPrediction();

                Vector3 playerPosition = player.position;
                float preferredX = activeQuarter.preferredX;
                float preferredZ = activeQuarter.preferredZ;

                // A zero preferred coordinate turns off steering on that axis.
                if (preferredX != 0)
                {
                    float distance = Mathf.Abs(playerPosition.x - preferredX);
                    // Gaps above 0.2 give 0.2 / 12, which already exceeds the 0.015 cap, so the
                    // fraction is always 0.015: a 2 unit gap shrinks by 0.03 and this axis's
                    // velocity by 1.5% per step.
                    if (distance > distanceThreshold)
                    {
                        float lerp = distance / distanceDivider;
                        if (lerp > lerpThreshold)
                            lerp = lerpThreshold;

                        playerPosition.x = Mathf.Lerp(playerPosition.x, preferredX, lerp);
                        player.position = playerPosition;

                        Vector3 velocity = rigidbody.velocity;
                        velocity.x = Mathf.Lerp(velocity.x, 0, lerp);
                        rigidbody.velocity = velocity;
                    }
                }

                if (preferredZ != 0)
                {
                    // Starts from the position already moved on x.
                    float distance = Mathf.Abs(playerPosition.z - preferredZ);
                    if (distance > distanceThreshold)
                    {
                        float lerp = distance / distanceDivider;
                        if (lerp > lerpThreshold)
                            lerp = lerpThreshold;

                        playerPosition.z = Mathf.Lerp(playerPosition.z, preferredZ, lerp);
                        player.position = playerPosition;

                        Vector3 velocity = rigidbody.velocity;
                        velocity.z = Mathf.Lerp(velocity.z, 0, lerp);
                        rigidbody.velocity = velocity;
                    }
                }
            }
            catch (NullReferenceException e)
            {
                // A null reference anywhere in the step destroys this manager's object.
                Debug.Log("ERROR: " + e);
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Gaps up to distanceThreshold are ignored; the per-step blend is gap / distanceDivider,
        /// capped at lerpThreshold.
        /// </summary>
        float distanceThreshold = 0.2f;
        float lerpThreshold = 0.015f;
        float distanceDivider = 12f;
    }
}
