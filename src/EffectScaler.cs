/*
 * Scales the object together with its child particle systems' start size, start speed and gravity,
 * always working from the values captured in Awake.
 */
using UnityEngine;

public class EffectScaler : MonoBehaviour
{
	public float scale = 1.0f;

	public float minScale;

	ParticleSystem[] ps;

	Vector3 orgScale;

	struct ParticleValue
	{
		public float scale;

		public float speed;

		public float gravity;
	}

	ParticleValue[] orgParticleValues;
	
	public void SetSize (float s)
	{
		// Using the stored originals keeps repeated calls from compounding; with minScale 0.5,
		// SetSize(0.2) uses 0.5 and a start size of 2 becomes 1.
		scale = Mathf.Max (minScale, s);
		
		gameObject.transform.localScale = orgScale * scale;
		
		if (ps != null)
		{
			for (int i=0; i<ps.Length; i++)
			{
				ps[i].startSize = orgParticleValues[i].scale * scale;
				
				ps[i].startSpeed = orgParticleValues[i].speed * scale;
				
				ps[i].gravityModifier = orgParticleValues[i].gravity * scale;
			}
		}
		
	}
	
	void Awake ()
	{
		orgScale = transform.localScale;
		
		ps = gameObject.GetComponentsInChildren<ParticleSystem>();
		
		orgParticleValues = new ParticleValue[ps.Length];
		
		if (ps != null)
		{
			for (int i=0; i<ps.Length; i++)
			{
				orgParticleValues[i].scale = ps[i].startSize;
				
				orgParticleValues[i].speed = ps[i].startSpeed;
				
				orgParticleValues[i].gravity = ps[i].gravityModifier;
			}
		}

		// An inspector scale other than 1 is applied at once.
		if (scale != 1.0f)
		{
			SetSize(scale);
		}
	}

	void Update ()
	{

	}
}
