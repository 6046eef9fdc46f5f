/*
 * Fades the _Color of every child mesh material from black to white on Play, or from white to
 * black on Stop, over speed seconds; when a Stop fade completes, the object is deactivated.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Effect Play Stop")]
public class EffectPlayStop : MonoBehaviour
{
	public enum STATE
	{
		FADE,
	}

	public enum PLAY_FLAG
	{
		NONE,
		PLAY,
		STOP,
	}

	public STATE state;
	
	public float speed = 1.0f;

	public PLAY_FLAG playFlag;

	float startTime;

	MeshRenderer[] meshs ;

	void Start()
	{
		meshs = GetComponentsInChildren<MeshRenderer>();

		// The inspector's playFlag picks an automatic fade at start; NONE leaves the materials
		// untouched.
		switch (playFlag)
		{
			case PLAY_FLAG.PLAY :
				Play ();
				break;
			
			case PLAY_FLAG.STOP :
				Stop ();
				break;
		}
	}

	public void Play ()
	{
		playFlag = PLAY_FLAG.PLAY;

		startTime = Time.time;

		Process ();
	}

	public void Stop ()
	{
		playFlag = PLAY_FLAG.STOP;

		startTime = Time.time;

		Process ();
	}

	public void SetMaterialColorIntensity (float v)
	{
		Color color = new Color (v, v, v, 1.0f);

		// meshs is filled in Start, so a call made before Start changes nothing.
		if (meshs != null)
		{
			foreach (MeshRenderer mesh in meshs)
			{
				if (mesh)
				{
					foreach (Material mat in mesh.materials)
					{
						mat.SetColor ("_Color", color);
					}
				}
			}
		}
	}
	
	private void Process ()
	{
		// With speed 2 and 0.5 seconds elapsed, rate is 0.25, giving intensity 0.25 while playing
		// and 0.75 while stopping.
		float rate = (Time.time - startTime) / speed;

		switch (playFlag)
		{
			case PLAY_FLAG.PLAY :
				if (rate > 1.0f)
				{
					SetMaterialColorIntensity (1.0f);

					playFlag = PLAY_FLAG.NONE;
				}
				else
				{
					SetMaterialColorIntensity (rate);
				}
				break;

			case PLAY_FLAG.STOP :
				if (rate > 1.0f)
				{
					SetMaterialColorIntensity (0.0f);

					gameObject.SetActive (false);

					playFlag = PLAY_FLAG.NONE;
				}
				else
				{
					SetMaterialColorIntensity (1.0f - rate);
				}
				break;
		}
	}

	void Update()
	{
		if (playFlag != PLAY_FLAG.NONE)
		{
			Process ();
		}
	}
}
