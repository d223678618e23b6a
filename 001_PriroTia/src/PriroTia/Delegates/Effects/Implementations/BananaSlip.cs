using System.Reflection;
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("bananaSlip", 0f, true)]
    public class BananaSlip : Effect
    {
        public BananaSlip(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// Cached across all calls once found. A failed lookup is retried on the next call.
        /// </summary>
        private static MethodInfo getBodypartRigMethod;
        
        // Helper method to call internal method via reflection
        public static Rigidbody GetBodypartRigReflection(Character character, BodypartType part)
        {
            if (character == null) return null;
            
            // Get the method info (cached for performance)
            if (getBodypartRigMethod == null)
            {
                getBodypartRigMethod = typeof(Character).GetMethod("GetBodypartRig", 
                    BindingFlags.NonPublic | BindingFlags.Instance);
                
                if (getBodypartRigMethod == null)
                {
                    return null; // Method not found
                }
            }
            
            // Invoke the method
            return getBodypartRigMethod.Invoke(character, new object[] { part }) as Rigidbody;
        }

        /// <summary>
        /// Marked with true in its attribute, as are the swarm and size effects.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            if (!localCharacter || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.Busy);
            }

            // The fall comes before the pushes so the limbs are already ragdolling when the
            // impulses land.
            localCharacter.RPCA_Fall(2f);
            
            // Get player's look direction
            Vector3 lookDirection = localCharacter.data.lookDirection_Flat;

            // Access internal bodypart rigidbody
            Rigidbody armLeft = GetBodypartRigReflection(localCharacter, BodypartType.Arm_L);
            // Any body part the lookup cannot resolve is simply skipped; the effect still reports
            // success.
            Rigidbody armRight = GetBodypartRigReflection(localCharacter, BodypartType.Arm_R);
            Rigidbody hip = GetBodypartRigReflection(localCharacter, BodypartType.Hip);
            Rigidbody torso = GetBodypartRigReflection(localCharacter, BodypartType.Torso);

            if (armLeft == null)
            {
            }
            else
            {
                // Impulse forces apply at once. The hip and torso forces use the default force
                // mode and act over one physics step.
                armLeft.AddForce((lookDirection + Vector3.up) * 200f, ForceMode.Impulse);
            }

            if (armRight != null)
                armRight.AddForce((lookDirection + Vector3.up) * 200f, ForceMode.Impulse);

            if (hip != null)
                hip.AddForce(Vector3.up * 1500f); // force upward smash

            if (torso != null)
                torso.AddForce(lookDirection * -300f); // push backward

            return EffectResponse.Success(request.ID);
        }
    }
}
