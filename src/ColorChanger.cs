/*
 * Collects particle systems and mesh renderers under this object and under listed inactive
 * objects, then tints all of them with one color, setting the particle start color and each listed
 * color property that a material has.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorChanger : MonoBehaviour
{
	public Color color;

	public GameObject[] disabledObjects;

	public string[] materialPropertyNames;

	List<Component> changedComponent = new List<Component> ();

	List<ParticleSystem> ps = new List<ParticleSystem> ();

	List<MeshRenderer> meshs = new List<MeshRenderer> ();

	void MaterialColorChange (Material mat, Color c)
	{
		foreach (string name in materialPropertyNames)
		{
			// Names a material lacks are skipped, so one list can cover several shaders.
			if (mat.HasProperty (name))
			{
				mat.SetColor (name, c);
			}
		}
	}

	void AppendColorComponents (GameObject obj)
	{
		ParticleSystem[] _ps = obj.GetComponentsInChildren<ParticleSystem> ();

		MeshRenderer[] _mesh = obj.GetComponentsInChildren<MeshRenderer> ();

		changedComponent.AddRange (_ps);

		changedComponent.AddRange (_mesh);

		ps.AddRange (_ps);

		meshs.AddRange (_mesh);
	}

	public void ColorChange (Color c)
	{
		foreach (var cand in ps)
		{
			cand.startColor = c;

			foreach (var mat in cand.renderer.materials)
			{
				MaterialColorChange (mat, c);
			}
		}

		foreach (var cand in meshs)
		{
			foreach (var mat in cand.materials)
			{
				MaterialColorChange (mat, c);
			}
		}
	}

	// Use this for initialization
	void Start ()
	{
		AppendColorComponents (gameObject);

		foreach (var cand in disabledObjects)
		{
			if (cand.activeSelf == false)
			{
				// Activated briefly because GetComponentsInChildren here skips inactive objects;
				// listed objects that are already active are not added by this loop.
				cand.SetActive (true);
				AppendColorComponents (cand);
				cand.SetActive (false);
			}
		}

		ColorChange (color);
	}

	// Update is called once per frame
	void Update ()
	{

	}
}
