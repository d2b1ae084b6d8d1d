/*
 * Applies one burst of cone-shaped damage when the object spawns. OnSpawn draws a random
 * multiplier between 0.75 and 1.25 and then runs HitTest. HitTest does anything only after
 * SetLocal(true) has been called. It checks every registered Target against a cone along the
 * transform's forward axis, whose radius grows linearly from startRadius to endRadius over range.
 * The damage for each hit is written into the sibling DamageSource just before ApplyDamageFrom, so
 * Awake must have cached that component and its original damage first.
 */
using UnityEngine;
using System.Collections.Generic;

public class HitCone : MonoBehaviour
{
    private Transform local;
    private bool localObject;
    
    public float startRadius = 0.25f; // start of the cone
    public float endRadius = 10f; // end of the cone
    public float range = 1250f;
    public float lifetime = 0.2f;

    private DamageSource damageSource;
    private float baseDamage;
    /// <summary>
    /// Stays 1 until OnSpawn replaces it, so a HitTest run before spawning applies unscaled damage.
    /// </summary>
    private float randomizer = 1;
    
    // Use this for initialization
    void Awake()
    {
        local = this.transform;
        damageSource = GetComponent( typeof( DamageSource ) ) as DamageSource;
        // Captured once because damageSource.damage is overwritten for every hit; reading it again
        // would compound earlier falloff.
        baseDamage = damageSource.damage;
    }

    void Start()
    {
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        if ( local == null )
        {
            local = this.transform;
        }
        
        Gizmos.DrawSphere( local.position, startRadius );
        Gizmos.DrawSphere( ( local.position + ( local.forward * range ) ), endRadius );
    }

    void HitTest()
    {
        List<Target> hitTargets = new List<Target>();

        if ( localObject )
        {
            // Reciprocal used to turn the target's local depth into a 0..1 fraction of the range.
            float rRange = 1f / range;
            foreach ( Target target in Target.AllTargets )
            {
                if ( target != null && target.me != null )
                {
                    Vector3 position = target.me.position;
                    Vector3 local_position = local.InverseTransformPoint( position );
                    // Only targets strictly in front of the transform and closer than range are
                    // tested; anything behind or beyond is skipped.
                    if ( local_position.z < range && local_position.z > 0 )
                    {
                        float zPerc = local_position.z * rRange;
                        float zSq = zPerc * zPerc;
                        // Linear radius at that depth, e.g. with the defaults and z = 625, zPerc =
                        // 0.5 and radius = 0.25 + 9.75 * 0.5 = 5.125.
                        float radius = startRadius + ( ( endRadius - startRadius ) * zPerc );
                        
                        Vector3 test_position = local_position;
                        // A body with a rigidbody is tested at the point of its bounds closest to
                        // the cone axis at the target's depth, so a large body counts as hit when
                        // any part of its bounds is inside the cone.
                        if ( target.rigidbody )
                        {
                            // Abandon simple geometry to retrieve ClosestPoint on Rigidbody
                            position = target.rigidbody.ClosestPointOnBounds( local.position + ( local.forward * local_position.z ) );
                            test_position = local.InverseTransformPoint( position );
                        }
				    
                        // Only x and y matter here because the depth was already checked above.
                        Vector2 localHit = new Vector2( test_position.x, test_position.y );
                        // Note that because Vector2 is a struct, this is copying values instead of references
                        if ( localHit.sqrMagnitude < ( radius * radius ) )
                        {
                            // damage falls off with distance, rounded up
						    
                            float gDam = 1f - zPerc; // geometric damage
                            // Falloff is squared and rounded up before the random multiplier, so
                            // the result can be fractional, e.g. baseDamage 100 at zPerc 0.5 gives
                            // ceil(25) = 25, times 1.1 = 27.5.
                            damageSource.damage = randomizer * Mathf.Ceil( baseDamage * gDam * gDam );
						    
                            target.ApplyDamageFrom( gameObject );
                        }
                    }
                }
            }
        }
    }

    void OnSpawn()
    {
        randomizer = Random.Range( 0.75f, 1.25f );
        HitTest();
    }

    public void SetLocal( bool local )
    {
        localObject = local;
    }
}
