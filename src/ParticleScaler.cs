/*
 * Sets startSize to size on each non-null particle system in ps, at Start and whenever UpdateSize
 * is called.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Particle Scaler")]
public class ParticleScaler : MonoBehaviour
{
	public ParticleSystem[] ps;
	public float size = 1;
	// Use this for initialization
	void Start ()
	{
		UpdateSize();
	}

	public void UpdateSize()
	{
		foreach(ParticleSystem t in ps)
		{
			if( t != null )
			{
				t.startSize = size;
			}
		}
	}


}
