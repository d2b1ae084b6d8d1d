/*
 * Holds per-build distribution settings in one persistent component and exposes them through
 * static properties that read the last-woken instance. With no instance, every flag reads false
 * except NetworkEnabled, which reads true, and both store URLs fall back to
 * SolraLio.Setting.BasePath. On quit it can open the store when the game is not the full version.
 */
using UnityEngine;

using MelbeTix;

#pragma warning disable 0162

public class DistributionConfig : MonoBehaviour
{
	public bool openStoreOnQuit;
	public bool showUpsellInStandalone;
	public bool enableSerialRegistration;
	public bool enableStandaloneDemo;
	public bool defaultFullVersion;
	public bool useExternalStore;
	
	public string distributionName = "Dev";
	public bool networkEnabled = true;
	public string externalStoreUrl = "";
	public string museStoreExtension = "store/guns-of-icarus/";
	public string[] targets = new string[0];
	public TargetPlatform[] platforms = new TargetPlatform[0];

	static DistributionConfig instance;
	
	public static bool OpenStoreOnQuit
	{
		get 
		{ 
			return instance != null && instance.openStoreOnQuit; 
        }
	}

	public static bool ShowUpsellSplash
	{
		get 
		{ 
			// True for any build that is not standalone; standalone builds also need
			// showUpsellInStandalone.
			return (instance != null && (
				instance.showUpsellInStandalone || 
				!MideRex.IsStandalone)); 
        }
	}
	
	public static bool SerialRegistrationEnabled
	{
		get 
		{   
			return instance != null && instance.enableSerialRegistration; 
        }
	}

	public static bool StandaloneDemoEnabled
	{
		get 
		{ 
			return instance != null && instance.enableStandaloneDemo; 	
        }
	}

	public static bool NetworkEnabled
	{
		get
		{
			return instance == null || instance.networkEnabled;
			
		}
	}

	public static bool DefaultFullVersion
	{
		get
		{
			return instance != null && instance.defaultFullVersion;
		}
	}
	
	public static string StoreUrl
	{
		get
		{
            if (instance != null)
            {
                // An external store URL is used as given, without the base path.
                if (instance.useExternalStore)
                { 
  				    return instance.externalStoreUrl;   
                }
                return SolraLio.Setting.BasePath + instance.museStoreExtension;
            }
            return SolraLio.Setting.BasePath;
		}
	}

	public static string MuseStoreUrl
	{
		get
		{
            if(instance != null)
            {
                return SolraLio.Setting.BasePath + instance.museStoreExtension;
		    }
            return SolraLio.Setting.BasePath;
		}
	}
	
	//initialize to default values.
	public void Reset()
	{
		// Unity calls Reset when the component is added or reset in the editor. It leaves
		// networking on and every other feature flag off.
		distributionName = "dev";
		targets = new string[0];
		
		networkEnabled = true;
		defaultFullVersion = false;
		openStoreOnQuit = false;
		showUpsellInStandalone = false;
		enableSerialRegistration = false;
		enableStandaloneDemo = false;
		useExternalStore = false;
		externalStoreUrl = "http://shop.example/store";
		platforms = new TargetPlatform[] { TargetPlatform.Windows, TargetPlatform.OSX, TargetPlatform.Web};
	}
	
	public void Awake()
	{
        // A later instance's Awake replaces this one as the source of the static properties.
        // DontDestroyOnLoad keeps it alive across scene loads.
        instance = this;
		DontDestroyOnLoad(gameObject);
    }

    void OnApplicationQuit ()
    {
		if(OpenStoreOnQuit && !IcarusLevel.IsFullVersion)
		{
			// Uses StoreUrl, so the external store is opened when useExternalStore is set.
			Application.OpenURL(StoreUrl);
		}
    }    
}
