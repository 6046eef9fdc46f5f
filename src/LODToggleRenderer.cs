/*
 * Keeps this object's renderer and particle emission on only while MinimumLOD fits under
 * Shader.globalMaximumLOD, rechecking whenever that global value changes.
 */
using UnityEngine;


	public class LODToggleRenderer : MonoBehaviour
	{
		private int lastGlobalMaximumLOD;
		public int MinimumLOD = 500;

		private void Start()
		{
			lastGlobalMaximumLOD = Shader.globalMaximumLOD;

			UpdateRenderer();
		}

		private void Update()
		{
			if (Shader.globalMaximumLOD != lastGlobalMaximumLOD)
			{
				lastGlobalMaximumLOD = Shader.globalMaximumLOD;

				UpdateRenderer();
			}
		}

		private void UpdateRenderer()
		{
			// With a global maximum of 300 and the default 500, the object is hidden.
			bool visible = MinimumLOD <= Shader.globalMaximumLOD;

			if (gameObject.renderer != null)
			{
				gameObject.renderer.enabled = visible;
			}

			if (gameObject.particleSystem != null)
			{
				gameObject.particleSystem.enableEmission = visible;
			}
		}
	}
