/*
 * Puts an awakening stage straight into its final look. It moves the camera to a fixed position
 * and clears the black overlay. It turns on the post, revolution and light objects and turns off
 * the pre effect and the crystal. Finally it switches the hero starter from effect 0 to effect 1.
 */
using UnityEngine;

public class AwakenEffectSkip : MonoBehaviour {

	public GameObject camaraObj;
	public MaterialColor blackScreen;
	public GameObject airbrushLightScreen;
	public GameObject revolutionEffect_Post;
	public GameObject preEffect;
	public GameObject revolutionEffect;
	public GameObject spotLightQuad;
	public GameObject crystalObj;

	public ObjectStarter heroObj;

	public void SetSkip()
	{
		camaraObj.gameObject.transform.position = new Vector3(0.0f, 0.95f, -2.27f);
		blackScreen.color = Color.clear;
		airbrushLightScreen.SetActive(true);
		revolutionEffect_Post.SetActive (true);
		preEffect.SetActive (false);
		revolutionEffect.SetActive (true);
		spotLightQuad.SetActive (true);
		crystalObj.SetActive (false);

		heroObj.EnableEffect (0, false);
		heroObj.EnableEffect (1, true);
	}
}
