/*
 * Runs a gun seat that charges while Fire1 is held on a sighted target and then fires several
 * lightning arcs. While the seat is occupied and no arcs exist, LocalUpdate rescans for targets
 * whose on-screen bounds overlap sightRect. Holding fire ramps up the particles, shake and sound
 * pitch, and when the charge completes FireBolts spawns numArcs arcs. Releasing fire or losing the
 * target calls ResetArc, which destroys the arcs and sets a reload time from how long firing
 * lasted. The arcs list is the shared state that separates firing from recharging. In network
 * games, StartArc and EndArc events let OnReceiveEvent mirror the arcs on remote copies, while
 * RemoteUpdate advances their timers.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightningGunSeat : GunSeat
{
    /// <summary>
    /// Holds the most recently spawned arc; the unseated branch of LocalUpdate tests it to decide
    /// whether to call ResetArc.
    /// </summary>
    private LightningArc arc;
    public LayerMask arcLayers;
    public float chargeTime = 2.0f;
    public int fullChargeEmission = 20;
    public ParticleEmitter cooldown;
    public int numArcs = 3;
    public float arcDispersion = 500.0f;
    public AudioSource chargingSound;
    public AudioClip cooldownSound;
    private float firingTime;
    private float minPitch = 0.5f, maxPitch = 1.5f;

    /// <summary>
    /// Transforms sighted by the last scan; FireBolts extends this list with nearby colliders, and
    /// ResetArc empties it.
    /// </summary>
    private List<Transform> targets = new List<Transform>();
    /// <summary>
    /// Arcs currently alive; a non-empty list blocks recharging, rescanning and reloading.
    /// </summary>
    private List<LightningArc> arcs = new List<LightningArc>();

    public override void LocalUpdate()
    {
        // if we're not shooting, recharge
        if ( arcs.Count == 0 )
        {
            // Reload progress accumulates only while no arcs are alive, whether or not anyone is
            // seated.
            reloadingFor += Time.deltaTime;
        }
        if ( ( sitsT != null ) && ( Time.timeScale > 0 ) )
        {
            // for mission timestats...
            seatedTime += Time.deltaTime;

            // After a target is found, rescanning pauses for 0.25 s; with nothing found, the scan
            // repeats every frame.
            if ( timeToTarget > 0.0f )
            {
                timeToTarget -= Time.deltaTime;
            }
            else if ( arcs.Count == 0 )
            {
                // Cleared before the scan so that a scan with no overlap leaves target null, which
                // drives the lost-target branch further down.
                target = null;
                if ( cam == null )
                {
                    cam = Camera.main;
                }
                targets.Clear();
                foreach ( Target viableTarget in Target.AllTargets )
                {
                    // Skips Icarus-side targets and any target without a collider, because its
                    // collider bounds are needed for projection.
                    if ( viableTarget != null && viableTarget.me != null && viableTarget.side != Allegiance.Icarus && viableTarget.collider )
                    {
                        Bounds bounds = viableTarget.collider.bounds;
                        Vector3 min = cam.WorldToScreenPoint( bounds.min );
                        Vector3 max = cam.WorldToScreenPoint( bounds.max );
                        Rect screenBounds = new Rect();
                        // Projected corners can swap order on screen, e.g. min.x 400 and max.x 300
                        // give xMin 300 and xMax 400.
                        if ( min.x < max.x )
                        {
                            screenBounds.xMin = min.x;
                            screenBounds.xMax = max.x;
                        }
                        else
                        {
                            screenBounds.xMin = max.x;
                            screenBounds.xMax = min.x;
                        }
                        if ( min.y < max.y )
                        {
                            screenBounds.yMin = min.y;
                            screenBounds.yMax = max.y;
                        }
                        else
                        {
                            screenBounds.yMin = max.y;
                            screenBounds.yMax = min.y;
                        }

                        // Both corners must lie in front of the camera (positive depth);
                        // projections of points behind it would produce a false rectangle.
                        if ( min.z > 0 && max.z > 0 )
                        {
                            // Every overlapping target is collected, and target ends up as the
                            // last one added.
                            if ( MathLib.RectsOverlap( screenBounds, sightRect ) )
                            {
                                target = viableTarget.me;
                                targets.Add( viableTarget.me );
                                timeToTarget = 0.25f;
                            }
                        }
                    }
                }
            }


            // Reload when we're out and cool down accordingly
            if ( currentAmmunition <= 0 && arcs.Count == 0 && reloadingFor >= reloadTime )
            {
                // Refills only when the gun is empty, no arcs are alive and reloadingFor has
                // reached reloadTime.
                currentAmmunition = ammunition;

                firingTime = 0;
                reloadingFor = 0;
            }

            // Particles are switched off every frame and switched back on only in the charging
            // branch below.
            shooter.spawnParticles.emit = false;
            if ( Input.GetButton( "Fire1" ) )
            {
                // With no ammunition and no arcs, holding fire only resets the shake and the
                // charge.
                if ( currentAmmunition <= 0 && arcs.Count == 0 )
                {
                    shaky = Vector3.zero;
                    firingTime = 0f;
                }
                else if ( target != null )
                {
                    if ( firingTime < chargeTime && ( arcs.Count == 0 ) )
                    {
                        firingTime += Time.deltaTime;

                        shooter.spawnParticles.emit = true;
                        // Emission scales with charge, e.g. fullChargeEmission 20 and firingTime 1
                        // give 20, reaching 40 at a full 2 s charge.
                        float emitted = fullChargeEmission * MathLib.Clamp( firingTime, 0.0f, chargeTime );
                        shooter.spawnParticles.maxEmission = emitted;
                        shooter.spawnParticles.minEmission = emitted;

                        // Fires on the frame the charge crosses chargeTime; from then on arcs is
                        // non-empty, so later frames take the else-if branch.
                        if ( firingTime >= chargeTime && currentAmmunition > 0 )
                        {
                            FireBolts();
                        }
                    }
                    else if ( firingTime >= chargeTime )
                    {
                        // Firing time keeps growing while the arcs last, which lengthens the
                        // reload that ResetArc computes.
                        firingTime += Time.deltaTime;

                        // Charge is complete but nothing was fired, for example because ammunition
                        // was gone at the crossing, so the charge is discarded.
                        if ( arcs.Count == 0 )
                        {
                            ResetArc();
                        }
                    }

                    // Camera shake builds in proportion to how long the gun has been charging or
                    // firing.
                    shaky += UnityEngine.Random.insideUnitSphere * Time.deltaTime * shake * firingTime;
                    if ( chargingSound )
                    {
                        // Pitch follows half the firing time within 0.5..1.5, e.g. 1.0 at a 2 s
                        // charge.
                        chargingSound.pitch = MathLib.Clamp( firingTime * 0.5f, minPitch, maxPitch );
                        if ( !chargingSound.isPlaying )
                        {
                            chargingSound.Play();
                        }
                    }
                }

                // Lost the target while charging
                if ( firingTime > 0 && target == null && ( arcs.Count == 0 ) )
                {
                    firingTime += 0.3f;
                    ResetArc();
                    // ResetArc sets no reload when no arcs existed, so a lost target is penalised
                    // here with a fixed 1.5 s reload and an emptied gun.
                    reloadTime = 1.5f;
                    reloadSpeed = 1.0f / reloadTime;
                    reloadingFor = 0.0f;
                    currentAmmunition = 0;
                }
            }

            if ( Input.GetButtonUp( "Fire1" ) )
            {
                // Releasing fire ends both an unfinished charge and any live arcs.
                ResetArc();
            }

            LockAngles();
        }
            
        // not seated at all, release the fire
        else if ( arc != null && Time.timeScale > 0 )
        {
            ResetArc();
        }
        else if ( Time.timeScale > 0 )
        {
            ResetAngles();
        }

        if ( cooldown )
        {
            bool cooldownStatus = cooldown.emit; // working with audio for heat/cool off...
            // The cooldown emitter runs while the gun is empty, not charging, and more than 0.25 s
            // of reload remains, e.g. it is off at reloadTime 1.5 with reloadingFor 1.3.
            cooldown.emit = ( currentAmmunition <= 0 && firingTime == 0 && ( reloadTime - reloadingFor > 0.25f ) );
            if ( cooldown.emit )
            {
                Debug.Log( "" + firingTime + " " + reloadTime + " " + reloadingFor );
            }
            // The sound plays only on the frame the emitter switches from off to on.
            if ( cooldown.emit && !cooldownStatus && cooldownSound )
            {
                SoundEffects.PlayOneShot( cooldownSound, me.position, 1.0f, 0.1f );
            }
        }
    }

    /// <summary>
    /// Uses one round to fire a volley of arcs. Each sighted target adds the transforms of all
    /// colliders in arcLayers within arcDispersion of it. A collider near several targets is added
    /// several times, which raises its chance of being picked. Each arc then picks from the whole
    /// pool with replacement.
    /// </summary>
    private void FireBolts()
    {
        --currentAmmunition;

        List<Transform> newTargets = new List<Transform>();
        foreach ( Transform t in targets )
        {
            if ( t != null )
            {
                Collider[] potentialTargets = Physics.OverlapSphere( t.position, arcDispersion, arcLayers );
                foreach ( Collider col in potentialTargets )
                {
                    newTargets.Add( col.transform );
                }
            }
        }
        targets.AddRange( newTargets );

        for ( int i = 0; i < numArcs; ++i )
        {
            // The integer form of Random.Range excludes its upper bound, so the index stays in
            // range as long as targets is not empty.
            target = targets[Random.Range( 0, targets.Count )];
            shooter.defaultTarget = target;
            GameObject proj = shooter.Spawn();
            arc = proj.GetComponent( typeof( LightningArc ) ) as LightningArc;
            arcs.Add( arc );
            shooter.spawnParticles.emit = false;
            if ( MultiplayerGame.IsNetworkGame && NetworkObjectManager.Instance )
            {
                // One event per arc carries the target's name and the arc index, so remote copies
                // can spawn a matching arc.
                VWEvent eventObj = new VWEvent( "StartArc", name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "" );
                eventObj.Set( "target", target.name );
                eventObj.SetInteger( "i", i );
                NetworkObjectManager.Instance.SendEvent( eventObj );
            }
        }
    }

    /// <summary>
    /// Destroys all live arcs, stops charging, and clears targeting; the reload penalty applies
    /// only when arcs were actually alive.
    /// </summary>
    public void ResetArc()
    {
        foreach ( LightningArc a in arcs )
        {
            if ( a != null )
            {
                Destroy( a.gameObject );
            }
        }

        // Cooldown should only happen if we had arcs
        if ( arcs.Count > 0 )
        {
            ExplosionSystem.Instance.Thunder();

            // Reload grows with firing time, e.g. 3 s of firing gives 1.75 s, while firing shorter
            // than 0.25 s uses the firing time itself.
            if ( firingTime >= 0.25f )
            {
                reloadTime = 1.0f + ( firingTime * 0.25f );
            }
            else
            {
                reloadTime = firingTime;
            }

            reloadSpeed = 1.0f / reloadTime;
            reloadingFor = 0;
            shooter.spawnParticles.emit = false;
            currentAmmunition = 0;
        }

        // We can clear the arcs here
        arcs.Clear();
        targets.Clear();
        target = null;
        shooter.spawn = false;
        if ( chargingSound && chargingSound.isPlaying )
        {
            chargingSound.Stop();
        }
        firingTime = 0.0f;

        // Only the local copy announces the end, so remote copies do not echo EndArc back.
        if ( MultiplayerGame.IsNetworkGame && NetworkObjectManager.Instance && localObject )
        {
            NetworkObjectManager.Instance.SendEvent( new VWEvent( "EndArc", name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "" ) );
        }
    }

    /// <summary>
    /// Advances timers on a remote copy; firingTime counts only while arcs exist so that EndArc can
    /// compute a reload from it.
    /// </summary>
    public override void RemoteUpdate()
    {
        base.RemoteUpdate();

        if ( arcs.Count > 0 )
        {
            firingTime += Time.deltaTime;
        }
        
        // if we're not shooting, recharge
        if ( arcs.Count == 0 )
        {
            reloadingFor += Time.deltaTime;
        }

        // Same rule as the local emitter, but with no check on firingTime.
        if ( cooldown )
            cooldown.emit = ( currentAmmunition <= 0 && ( reloadTime - reloadingFor > 0.25f ) );
    }

    public override void OnReceiveEvent( VWEvent evt )
    {
        base.OnReceiveEvent( evt );
        // Listen on new event from a remote object
        if ( !localObject )
        {
            if ( evt.Action == "StartArc" )
            {
                string targetName = evt.Get( "target" ) as string;
                target = null;
                // Looks the target up by name across all Target objects; with duplicate names the
                // last match wins, and with no match no arc is spawned.
                foreach ( Target t in FindObjectsOfType( typeof( Target ) ) as Target[] )
                {
                    if ( t.name == targetName )
                        target = t.transform;
                }

                if ( target != null )
                {
                    Debug.Log( "Lightning gun targets " + target.name );
                    shooter.defaultTarget = target;
                    GameObject proj = shooter.Spawn();
                    arc = proj.GetComponent( typeof( LightningArc ) ) as LightningArc;
                    arcs.Add( arc );
                    shooter.spawnParticles.emit = false;
                }
            }
            else if ( evt.Action == "EndArc" )
            {
                foreach ( LightningArc a in arcs )
                {
                    if ( a != null )
                    {
                        Destroy( a.gameObject );
                    }
                }
                if ( arcs.Count > 0 )
                {
                    ExplosionSystem.Instance.Thunder();
                }

                arcs.Clear();
                shooter.spawn = false;
                // Always uses the long-firing formula, e.g. a firingTime of 2 gives a 1.5 s
                // reload.
                reloadTime = 1.0f + ( firingTime * 0.25f );
                reloadSpeed = 1.0f / reloadTime;
                reloadingFor = 0;
                shooter.spawnParticles.emit = false;
                firingTime = 0f;
            }
        }
    }
}
