/*
 * Shows a persistent overlay that fades in, stays alive through the next scene load, then fades
 * out and removes itself. While it is shown, it scrolls a tree texture and slides a zone marker
 * between two x positions. Start sets alpha to zero and activates only the bar whose index equals
 * zoneBarIndex. OnLevelWasLoaded reverses the fade direction. Update then uses one shared
 * per-frame step to drive the alpha, the scroll and the marker.
 */
using UnityEngine;

public class BattleZoneProgressScript : MonoBehaviour
{
	public GameObject root = null;
	public SpriteRenderer treeRepeat = null;
	
	public GameObject zoneObject = null;
	public GameObject[] zoneBars = null;
	public float[] zonePosX = null;
	public int startZone = 0;
	public int zoneBarIndex = 0;
	
	float fadeTime = 0.0f;
	float progressTime = 0.0f;
	bool fadeIn = true;
	
	void Start()
	{
		// Keeps the overlay alive across the scene change so that the fade-out can happen in the
		// new scene.
		DontDestroyOnLoad( gameObject );
		SetAlpha( 0.0f );
		
		if ( zoneBars != null )
		{
			for ( int i=0; i<zoneBars.Length; ++i )
			{
				zoneBars[i].SetActive( zoneBarIndex == i );
			}
		}
	}

	void OnLevelWasLoaded()
	{
		fadeIn = false;
	}

	void SetAlpha( float value )
	{
		if ( root )
		{
			SpriteRenderer[] renders = root.GetComponentsInChildren<SpriteRenderer>();
			foreach ( SpriteRenderer render in renders )
			{
				render.material.SetFloat( "_Alpha", value );
			}
		}
	}

	void Update()
	{
		// The step is the smaller of the fixed and unscaled deltas, so it ignores timeScale and
		// caps long frames. A full fade takes about one second of such steps.
		float deltaTime = Mathf.Min( Time.fixedDeltaTime, Time.unscaledDeltaTime );
		fadeTime = Mathf.Clamp01( fadeTime + ( fadeIn ? deltaTime : -deltaTime ) );
		SetAlpha( fadeTime );
		if ( !fadeIn && fadeTime <= 0.0f )
		{
			// When fading out reaches zero alpha, the object is scheduled for removal one second
			// later.
			Destroy( gameObject, 1.0f );
		}
	
		if ( treeRepeat )
		{
			treeRepeat.material.mainTextureOffset += deltaTime * Vector2.right * 0.1f;
		}
		if ( zoneObject )
		{
			float progressX0 = 0.0f;
			if ( zonePosX != null )
			{
				// If startZone is past the end of the array, the marker stays at x 0. If startZone
				// is the last entry, progressX1 equals progressX0 and the marker does not move.
				if ( startZone < zonePosX.Length )
					progressX0 = zonePosX[startZone];
			}
			
			float progressX1 = progressX0;
			if ( zonePosX != null )
			{
				if ( startZone + 1 < zonePosX.Length )
					progressX1 = zonePosX[startZone + 1];
			}
			
			progressTime = Mathf.Clamp01( progressTime + Mathf.Min( Time.fixedDeltaTime, Time.unscaledDeltaTime ) );
			// Example: zone positions 2 and 5, with progressTime 0.5 after half a second, give x =
			// 3.5.
			float progressX = Mathf.Lerp( progressX0, progressX1, progressTime );
			
			Vector3 pos = zoneObject.transform.localPosition;
			pos.x = progressX;
			zoneObject.transform.localPosition = pos;
		}
	}
}
