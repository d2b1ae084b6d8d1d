/*
 * Runs a repair station that the player uses by walking into its trigger and pressing Use.
 * OnTriggerEnter records this point as Usable and remembers the player. Each frame, Update runs
 * UseTest and tints the indicator by the health of repairTarget. Use starts the Repair coroutine,
 * which picks a duration from the health bracket and counts down while repairing holds. It then
 * restores the target and tells the network. Leaving the trigger calls EndRepair, which aborts the
 * countdown. The static Usable and Manned are shared by all points, and a non-null Manned stops a
 * second repair from starting.
 */
using System.Collections;
using UnityEngine;

public class RepairPoint : MonoBehaviour
{
    // specifically designed to fix these targets
    public Target repairTarget;
    // more generally designed to heal friendlies
    public static RepairPoint Usable;
    /// <summary>
    /// Set by Repair and cleared by EndRepair; UseTest refuses to start while it is set.
    /// </summary>
    public static RepairPoint Manned;

    // wrench stuff
    public GameObject healEffect;
    /// <summary>
    /// Repair brackets: life above 0.8 takes 3 s, above 0.5 takes 5 s, above 0.05 takes 7.5 s, and
    /// anything lower takes the full 11 s.
    /// </summary>
    public const float LightRepairTime = 3f;
    public const float LightRepairThreshold = 0.8f;
    public const float MedRepairTime = 5f;
    public const float MedRepairThreshold = 0.5f;
    public const float HeavyRepairTime = 7.5f;
    public const float HeavyRepairThreshold = 0.05f;
    public const float FullRepairTime = 11f;

    public float healthPerTick = 10f;
    public float tickTime = 1f;
    GameObject touching;
    Renderer indicator;
    Color baseColor;
    static Color fullHealthColor = Color.green;
    static Color midHealthColor = Color.yellow;
    static Color dangerColor = Color.red;

    public Transform me;
    bool repairing = false;
    float repairTime = 0;

    public float TimeToRepair
    {
        get { return repairTime; }
    }

    // Use this for initialization
    private void Awake()
    {
        me = transform;
        indicator = GetComponentInChildren( typeof( Renderer ) ) as Renderer;
        baseColor = indicator.material.GetColor( "_TintColor" );
        // If we disabled this from the level, we can disable this here?
        if ( ShipConfig.Instance && System.Array.IndexOf( ShipConfig.Instance.disabledRepairPoints, name ) >= 0 )
        {
            // A point listed by name in ShipConfig.disabledRepairPoints is shut off together with
            // its target and its whole object hierarchy.
            repairTarget.enabled = false;
            enabled = false;
            gameObject.SetActiveRecursively( false );
        }
        // Every point's Awake resets this shared flag.
        AnyRepairPointUsed = false;
    }

    public bool Damaged
    {
        get
        {
            return ( enabled && repairTarget.NormalizedLife < LightRepairThreshold );
        }
    }

    public bool InDanger
    {
        get
        {
            return ( enabled && repairTarget.NormalizedLife < repairTarget.helpAtHealth );
        }
    }

    public void OnTriggerEnter( Collider other )
    {
        if ( enabled && other.gameObject.tag == "Player" )
        {
            Usable = this;
            touching = other.gameObject;

            // the repair target can be zeroed out for non-fixabilitease
            if ( repairTarget != null && repairTarget.NormalizedLife < 1 )
            {
                // The Use prompt appears only when the target is below full health.
                SpriteHUD.Instance.ShowUseRepair();
            }
        }
    }

    // for blinking purposes...
    public void Update()
    {
        UseTest();

        if ( repairTarget )
        {
            Color c = fullHealthColor;
            // Above 0.8 life the tint moves from green to yellow, e.g. life 0.9 gives 0.5 of the
            // way; at 0.8 and below it moves from yellow toward red by 0.8 minus life.
            if ( repairTarget.NormalizedLife > LightRepairThreshold )
            {
                c = MathLib.LerpColor( fullHealthColor, midHealthColor, MathLib.Clamp01( 5f - ( repairTarget.NormalizedLife * 5f ) ) );
            }
            else
            {
                c = MathLib.LerpColor( midHealthColor, dangerColor, LightRepairThreshold - repairTarget.NormalizedLife );
            }
            // Alpha ping-pongs slowly between 0.1 and the colour's own alpha to make the indicator
            // blink.
            c.a = .1f + Mathf.PingPong( Time.time * .1f, c.a - .1f );
            indicator.material.SetColor( "_TintColor", c );
        }
    }

    public void UseTest()
    {
        // Repair starts only on the frame Use is pressed, when no point is manned, the player is
        // inside the trigger and the target is damaged.
        if ( enabled && ( Time.timeScale > 0 ) &&
            Input.GetButtonDown( "Use" ) && ( Manned == null ) && ( touching != null ) && ( touching.tag == "Player" ) && ( repairTarget != null ) && ( repairTarget.NormalizedLife < 1 ) )
        {
            StartCoroutine( "Repair" );
            AnyRepairPointUsed = true;
            // Animate, but let's not mess with the UI
            touching.SendMessage( "AnimateRepair", this );
        }
    }

    public void OnTriggerExit( Collider other )
    {
        if ( enabled && other.gameObject.tag == "Player" )
        {
            // EndRepair clears repairing, so a running Repair loop exits without restoring the
            // target.
            EndRepair();
            if ( Usable == this )
            {
                Usable = null;
                touching = null;
                SpriteHUD.Instance.HideUseRepair();
            }
        }
    }

    /// <summary>
    /// End the repair and notify this object's components with OnEndRepair.
    /// </summary>
    public void EndRepair()
    {
        SpriteHUD.Instance.HideRepair();
        SendMessage( "OnEndRepair", SendMessageOptions.DontRequireReceiver );
        repairing = false;
        Manned = null;
    }

    public static bool AnyRepairPointUsed;

    ////////////////////////////////////////
    // REPAIR
    public IEnumerator Repair()
    {
        // Set before the countdown so that EndRepair, called from elsewhere, can stop the loop
        // below.
        repairing = true;

        if ( Manned != null )
        {
            Debug.LogWarning( "Starting repairs while another repair point is active." );
        }
        SpriteHUD.Instance.HideUseRepair();
        Manned = this;

        if ( repairTarget != null )
        {
            SpriteHUD.Instance.ShowRepair();
            SendMessage( "OnStartRepair", SendMessageOptions.DontRequireReceiver );
            repairTime = FullRepairTime;

            if ( repairTarget.NormalizedLife > LightRepairThreshold )
            {
                repairTime = LightRepairTime;
            }
            else if ( repairTarget.NormalizedLife > MedRepairThreshold )
            {
                repairTime = MedRepairTime;
            }
            else if ( repairTarget.NormalizedLife > HeavyRepairThreshold )
            {
                repairTime = HeavyRepairTime;
            }

            float repairTimeNeeded = repairTime;

            // Counts down one frame at a time; TimeToRepair exposes the remaining time for
            // display.
            while ( repairTime > 0 && repairing )
            {
                yield return 0;
                repairTime -= Time.deltaTime;
            }

            // share SOMETHING in multiplayer!
            if ( repairing )
            {
                // In network games the restore is announced by target name, and the local player
                // is credited with the full bracket time unless the mission is already complete.
                if ( NetworkObjectManager.Instance && MultiplayerGame.IsNetworkGame )
                {
                    // Adjustable rates of help?
                    NetworkObjectManager.Instance.SendEvent( new VWEvent( "TargetRestore", repairTarget.name, VWEvent.Delivery.Verified, VWEvent.Caching.NoCache, "" ) );
                    // Credit for site rebuilding?
                    if ( IcarusPlayerObject.LocalPlayer && MissionManager.Instance && !MissionManager.Instance.MissionComplete )
                    {
                        IcarusPlayerObject.LocalPlayer.myRepairTime += repairTimeNeeded;
                    }
                }
                repairTarget.Restore();
            }
        }
        // Runs whether the repair finished or was aborted, so the HUD and Manned are always reset.
        EndRepair();

        if ( repairTarget.NormalizedLife >= 1 )
        {
            StartCoroutine( SpriteHUD.Instance.ShowFullyRepaired() );
        }
    }
}
