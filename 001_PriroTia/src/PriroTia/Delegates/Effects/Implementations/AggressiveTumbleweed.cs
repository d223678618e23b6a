using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Enhanced tumbleweed script that actively seeks and attacks players
    /// </summary>
    public class AggressiveTumbleweed : MonoBehaviour
    {
        public float rollForce = 15f;
        public float collisionForce = 20f;
        private float maxAngle = 180f;
        
        private Rigidbody rig;
        private PhotonView photonView;
        private Character currentTarget;
        private float lastTargetUpdate;
        private List<Character> ignored = new List<Character>();
        private float targetUpdateInterval = 0.5f; // Update target every 0.5 seconds
        private Vector3 wanderDir = -Vector3.right;
        
        /// <summary>
        /// Forces are re-rolled here, so the inspector defaults of 15 and 20 never apply on the
        /// first push.
        /// </summary>
        private void Start()
        {
            photonView = this.GetComponent<PhotonView>();
            rig = this.GetComponent<Rigidbody>();
            
            // Randomize speed a bit (more aggressive settings)
            rollForce = Mathf.Lerp(12f, 20f, Mathf.Pow(UnityEngine.Random.value, 2f));
            collisionForce = Mathf.Lerp(15f, 25f, Mathf.Pow(UnityEngine.Random.value, 2f));
            
            // Initial push
            var targetDir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized;
            if (rig != null)
            {
                // The first push uses half the roll force as a one-off impulse in a random flat
                // direction.
                rig.AddForce(targetDir * rollForce * 0.5f, ForceMode.Impulse);
            }
        }
        
        /// <summary>
        /// Only the owning client steers and applies force; other clients leave the body alone.
        /// </summary>
        private void FixedUpdate()
        {
            // Only handle logic on owner client
            if (!photonView.IsMine)
                return;
            
            // Update target periodically
            if (Time.time - lastTargetUpdate > targetUpdateInterval)
            {
                currentTarget = GetTarget();
                lastTargetUpdate = Time.time;
            }
            
            // Roll towards target or randomly if no target
            var targetDir = wanderDir;
            
            if (currentTarget != null)
            {
                // Move towards target with some randomness
                var directionToTarget = (currentTarget.Center - transform.position).normalized;
                // The vertical part is dropped so the push stays flat. The heading is normalized
                // again after the jitter is added.
                directionToTarget.y = 0; // Keep it horizontal
                targetDir = directionToTarget;
                
                // Add some randomness to make movement less predictable
                targetDir += new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0, UnityEngine.Random.Range(-0.3f, 0.3f));
                targetDir.Normalize();
            }
            else
            {
                // Random movement when no target found
                if (UnityEngine.Random.value < 0.1f) // 10% chance per frame to change direction
                {
                    wanderDir = targetDir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized;
                }
            }
            
            if (rig != null)
            {
                // Acceleration mode ignores mass, so the same rollForce gives the same speed
                // change on any body.
                rig.AddForce(targetDir * rollForce, ForceMode.Acceleration);
                
                // Cap max speed
                if (rig.velocity.magnitude > 25f)
                {
                    rig.velocity = rig.velocity.normalized * 25f;
                }
            }
        }
        
        /// <summary>
        /// Returns the nearest live character within 50 units that is not in the ignore list and
        /// lies within maxAngle of forward. Returns null when none qualifies.
        /// </summary>
        private Character GetTarget()
        {
            float maxDistance = 50f;
            Character closestTarget = null;
            
            foreach (var character in Character.AllCharacters)
            {
                if (character == null)
                    continue;
                    
                // Skip dead or incapacitated characters
                if (character.data.dead || character.data.fullyPassedOut)
                    continue;
                    
                var distance = Vector3.Distance(character.Center, transform.position);
                if (distance < maxDistance && 
                    !ignored.Contains(character) && 
                    Vector3.Angle(transform.forward, (character.Center - transform.position).normalized) <= maxAngle)
                {
                    // Shrinking maxDistance to each hit means only a closer character can replace
                    // the current pick.
                    maxDistance = distance;
                    closestTarget = character;
                }
            }
            
            return closestTarget;
        }
        
        /// <summary>
        /// Each character is hit at most once every 2 seconds. It enters the ignore list before the
        /// speed check, so slow touches also start the cooldown.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            var rigidbody = collision.gameObject.GetComponentInParent<Character>();
            if (!rigidbody)
            {
                return;
            }
            
            if (ignored.Contains(rigidbody))
            {
                return;
            }

            StartCoroutine(IgnoreTarget(rigidbody));

            // Speed is mapped to 0 to 1 over 0 to 20 units per second: 10 gives 0.5, and 20 or
            // more gives 1. With no rigidbody the value is 0.5.
            var damageMultiplier = Mathf.Clamp01((rig != null ? rig.velocity.magnitude : 10f) / 20f);
            // Below 0.1, which is under 2 units per second, the touch does nothing.
            if (damageMultiplier < 0.1f)
            {
                return;
            }
            
            // Apply collision force
            if (rig != null)
            {
                var targetRig = rigidbody.GetComponent<Rigidbody>();
                if (targetRig != null)
                {
                    targetRig.AddForce(rig.velocity.normalized * collisionForce * damageMultiplier, ForceMode.Impulse);
                }
                
                // Try to make character fall/stumble
                try
                {
                    var fallMethod = rigidbody.GetType().GetMethod("Fall", BindingFlags.Public | BindingFlags.Instance);
                    if (fallMethod != null)
                    {
                        // Both stumble length and injury scale with the multiplier: at 0.5 the
                        // stumble is 1 and the injury 0.05.
                        fallMethod.Invoke(rigidbody, new object[] { 2f * damageMultiplier, 0f });
                    }
                }
                catch
                {
                    // Ignore if method doesn't exist
                }
            }
            
            // Apply injury
            try
            {
                var addStatusMethod = rigidbody.GetType().GetMethod("AddStatus", BindingFlags.Public | BindingFlags.Instance);
                if (addStatusMethod != null)
                {
                    addStatusMethod.Invoke(rigidbody, new object[] { "Injury", damageMultiplier * 0.1f, false });
                }
            }
            catch
            {
                // Ignore if method doesn't exist
            }
            
            // Log the interaction
            PriroTiaMod.Instance?.Logger.LogInfo($"[AggressiveTumbleweed] Attacked {rigidbody.name} with damage multiplier {damageMultiplier:F2}");
        }
        
        /// <summary>
        /// Runs on this component, so it stops if the tumbleweed is destroyed or disabled.
        /// </summary>
        public IEnumerator IgnoreTarget(Character target)
        {
            ignored.Add(target);
            yield return new WaitForSeconds(2f); // Ignore for 2 seconds
            ignored.Remove(target);
        }
        
        /// <summary>
        /// Repeated calls multiply again: two calls make rollForce 2.25 times its value.
        /// </summary>
        public void MakeMoreAggressive()
        {
            rollForce *= 1.5f;
            collisionForce *= 1.3f;
            maxAngle = 360f; // Can target anything
        }
    }
}
