// Plain stand-in for the HUD's sprite package (UISprite): one placed sprite of a UISpriteManager; it holds its place, size, colour and state and draws nothing.
using UnityEngine;
using System.Collections;

/// <summary>
/// A sprite starts white and clear (alpha 0), active or not as AddSprite says. Activate and
/// Deactivate set Active at once and fade the alpha to 1 or 0 over the time given; a fade toward the
/// colour already aimed at goes on as it is, so calling Activate each frame does not restart it.
/// </summary>
public class UISprite
{
	public Vector2 position;
	public Vector2 scale;
	public Quaternion rotation = Quaternion.identity;
	public int Depth;

	Sprite sprite;
	bool active;
	Color fromColor = new Color(1f, 1f, 1f, 0f);
	Color toColor = new Color(1f, 1f, 1f, 0f);
	float fadeStart;
	float fadeTime;
	float phaseStart;
	float phasePeriod;

	internal UISprite(Sprite sprite, Vector2 position, Vector2 scale, bool active)
	{
		this.sprite = sprite;
		this.position = position;
		this.scale = scale;
		if(active)
			Activate(0f);
	}

	public bool Active
	{
		get { return active; }
	}

	/// <summary>
	/// The sprite shown; SwapEqualSprite changes it.
	/// </summary>
	public Sprite Sprite
	{
		get { return sprite; }
	}

	/// <summary>
	/// The colour now, along its fade, with the alpha pulsing while PhaseAlpha is on.
	/// </summary>
	public Color color
	{
		get
		{
			Color c = FadedColor();
			if(phasePeriod > 0f)
				c.a *= 1f - Mathf.PingPong((Time.time - phaseStart) * 2f / phasePeriod, 1f);
			return c;
		}
	}

	public void Activate(float time)
	{
		active = true;
		FadeAlpha(1f, time);
	}

	/// <summary>
	/// Also ends a PhaseAlpha pulse.
	/// </summary>
	public void Deactivate(float time)
	{
		active = false;
		phasePeriod = 0f;
		FadeAlpha(0f, time);
	}

	/// <summary>
	/// Pulses the alpha from full to clear and back once every period seconds, until Deactivate.
	/// </summary>
	public void PhaseAlpha(float period)
	{
		phaseStart = Time.time;
		phasePeriod = period;
	}

	public void FadeAlpha(float alpha, float time)
	{
		Color target = toColor;
		target.a = alpha;
		FadeColor(target, time);
	}

	public void FadeColor(Color target, float time)
	{
		if(target == toColor)
			return;
		fromColor = FadedColor();
		toColor = target;
		fadeStart = Time.time;
		fadeTime = time;
	}

	/// <summary>
	/// Shows another picture of the same size in the sprite's place (a counter's digits).
	/// </summary>
	public void SwapEqualSprite(Sprite other)
	{
		sprite = other;
	}

	/// <summary>
	/// Fits the drawn quad to the sprite's size and scale after a move; the stand-in draws no quad.
	/// </summary>
	public void FixSize()
	{
	}

	Color FadedColor()
	{
		if(fadeTime > 0f && Time.time - fadeStart < fadeTime)
			return fromColor + (toColor - fromColor) * ((Time.time - fadeStart) / fadeTime);
		return toColor;
	}
}
