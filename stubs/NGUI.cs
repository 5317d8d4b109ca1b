// A plain stand-in of NGUI, the UI library of the game's scene: only the members that the game
// and the example call. There is no renderer, so widgets only hold their values.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public string text = string.Empty;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate> ();
	public Color defaultColor = Color.white;
}

public class EventDelegate
{
	public delegate void Callback ();
	readonly Callback callback;

	public EventDelegate (Callback call) => callback = call;

	// What a click on a button does with its onClick list.
	public static void Execute (List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray ())
			d.callback ();
	}
}

// Its alpha goes from its start value to `to` over its duration once played.
public class TweenAlpha : MonoBehaviour
{
	public float from = 1, to = 1, duration = 1, value = 1;
	float factor;
	bool playing;

	public void ResetToBeginning ()
	{
		factor = 0;
		value = from;
	}

	public void Play () => playing = true;

	void Update ()
	{
		if (!playing)
			return;
		factor = Math.Min (1, factor + Time.deltaTime / duration);
		value = from + (to - from) * factor;
		playing = factor < 1;
	}
}
