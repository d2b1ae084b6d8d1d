/*
 * Shows a purchase screen after start-up, unless the build skips it or the player owns the full
 * version; in those cases it goes straight to the menu scene. Start makes that choice and fades
 * the screen in over one second. OnGUI draws the screen and sends each button either to the store
 * or to LoadMenu, which waits until the menu scene can be loaded.
 */
using UnityEngine;
using System.Collections;
using MelbeTix;

public class Upsell : MonoBehaviour 
{
    public Texture2D upsellScreen;
    public GUISkin skin;

    public Rect buyButton;
    public Rect proceedButton;
    public Rect boughtButton;

    private bool show = false;
    bool loading = false;
    float fade = 0;

	IEnumerator Start()
	{
        yield return new WaitForSeconds(1);
        if (!DistributionConfig.ShowUpsellSplash)
        {
            this.show = false;
            this.StartCoroutine(LoadMenu());
            yield break;
        }
        Debug.Log(SolraLio.User.Id);
        if (AccountManager.IsUserLoggedIn() || AccountManager.OfflineLogin())
        {
            // Ownership is checked only when a login, online or offline, succeeds.
            yield return StartCoroutine(IcarusLevel.PurchaseTest());
        }

        if (IcarusLevel.IsFullVersion)
        {
            this.show = false;
            this.StartCoroutine(LoadMenu());
        }
        else
        {
            this.show = true;
            while (fade < 1)
            {
                fade += Time.deltaTime;
                yield return 0;
            }
        }
    }
	
	void OnGUI()
	{
        if (!show) { return; }

        GUI.skin = this.skin;
        // The backdrop alpha is fade*2, so it turns opaque after 0.5 s while the panel takes the
        // full second.
        GUI.color = new Color(0, 0, 0, fade * 2);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.upsellScreen);
        GUI.color = new Color(1, 1, 1, fade);

        // The group centres the texture on screen; the button rects are measured from its top-left
        // corner.
        GUI.BeginGroup(new Rect((Screen.width - this.upsellScreen.width) * 0.5f, (Screen.height - this.upsellScreen.height) * 0.5f, this.upsellScreen.width, this.upsellScreen.height));
        GUI.DrawTexture(new Rect(0, 0, this.upsellScreen.width, this.upsellScreen.height), this.upsellScreen);
        if (GUI.Button(this.buyButton, "", "BuyButton"))
        {
            this.StartCoroutine(BringUpStore());
        }
        if (DistributionConfig.SerialRegistrationEnabled && GUI.Button(this.boughtButton, "", "BoughtButton"))
        {
            this.StartCoroutine(LoadMenu());
        }
        // This affects only the proceed button, which is drawn after it.
        GUI.enabled = !loading;
        if (GUI.Button(this.proceedButton, "> or continue to the lite version <", "ProceedButton"))
        {
            this.StartCoroutine(LoadMenu());

            // We're playing the demo
            MideRex.PlayDemo = true;
        }
        GUI.EndGroup();
    }

    IEnumerator BringUpStore()
    {
        // Leaves full screen and waits one frame before opening the store page.
        Screen.fullScreen = false;
        yield return 0;
        Application.OpenURL(DistributionConfig.StoreUrl);
    }

    IEnumerator LoadMenu()
    {
        this.loading = true;
        while(!Application.CanStreamedLevelBeLoaded("menu"))
            yield return 0; 
        show = false;
        // Disabling the component stops OnGUI from drawing the screen during the load.
        enabled = false;
        Application.LoadLevel("menu");
    }
}
