/*
 * Plays a timed series of HUD tutorial sprites once OnShipLoaded is called. It first waits for a
 * UISpriteManager to exist and builds the sprite list, then steps through the list. At each step
 * it fades a sprite in and fades out the one shown two steps earlier, so two messages overlap on
 * screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpriteTutorial : MonoBehaviour {

	UISprite[] tutorialSprites;

	public void Awake(){
		// Stays empty until InitTutorial finishes.
		tutorialSprites = new UISprite[0];
	}

	public void OnShipLoaded(){
		StartCoroutine(DoTutorial());
	}

	IEnumerator DoTutorial(){

		yield return StartCoroutine(InitTutorial());
		
		var lastSprite = default(UISprite);
		var currentSprite = default(UISprite);
		var index = 0;
		foreach(var sprite in tutorialSprites){
			// lastSprite lags two entries behind, so at step 2 sprite 0 fades out as sprite 2
			// fades in.
			if(lastSprite != null){
				lastSprite.Deactivate(0.5f);
			}
			if(sprite != null){
				sprite.Activate(0.5f);
			}
			// With the 11 entries built below, steps 0 to 6 last 1.5 s and steps 7 to 10 last 2.5
			// s.
			if(index < 7){
				yield return new WaitForSeconds(1.5f);
			}else{
				yield return new WaitForSeconds(2.5f);
			}
			lastSprite = currentSprite;
			currentSprite = sprite;
			
			++index;
		}
		// After the loop the last two entries are still showing, so both are faded out.
		if(currentSprite != null){
			currentSprite.Deactivate(0.5f);
		}
		if(lastSprite != null){
			lastSprite.Deactivate(0.5f);
		}
	}

	IEnumerator InitTutorial(){
		var spriteManager = default(UISpriteManager);
		// Checks once per frame until a manager exists.
		while(spriteManager == null){
			spriteManager = FindObjectOfType(typeof(UISpriteManager)) as UISpriteManager;
			yield return 0;
		}
		spriteManager.FlagForDepthSort();
		var sprites = new List<UISprite>();
		// Subtracting the sprite's width lines its right edge up with the screen width; the y
		// offsets of these first entries rise by 30 each.
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.Welcome.pWidth, -Screen.height + 180), new Vector2(1, 1), HUDSprites.Welcome));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.Pirates.pWidth, -Screen.height + 210), new Vector2(1, 1), HUDSprites.Pirates));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.HostileLands.pWidth, -Screen.height + 240), new Vector2(1, 1), HUDSprites.HostileLands));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.Unforgiving.pWidth, -Screen.height + 270), new Vector2(1, 1), HUDSprites.Unforgiving));
		// The null entry makes a step that shows nothing new but still fades out the entry two
		// places back.
		sprites.Add(null);
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.YouMust.pWidth, -Screen.height * 0.5f), new Vector2(1, 1), HUDSprites.YouMust));
		sprites.Add(spriteManager.AddSprite(false, new Vector2((Screen.width - HUDSprites.ManGuns.pWidth) * 0.5f, -Screen.height * 0.5f), new Vector2(1, 1), HUDSprites.ManGuns));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(Screen.width - HUDSprites.WatchDamage.pWidth - 11f, -100), new Vector2(1, 1), HUDSprites.WatchDamage));
		sprites.Add(spriteManager.AddSprite(false, new Vector2((Screen.width - HUDSprites.Cargo.pWidth) * 0.5f - 35f, -Screen.height + 95), new Vector2(1, 1), HUDSprites.ProtectCargo));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(100, -60), new Vector2(1, 1), HUDSprites.CountMeters));
		sprites.Add(spriteManager.AddSprite(false, new Vector2(100, -60), new Vector2(1, 1), HUDSprites.CountMeters));
		tutorialSprites = sprites.ToArray();
	}
}
