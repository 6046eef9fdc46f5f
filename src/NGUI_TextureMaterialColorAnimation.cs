/*
 * Sets a shader colour property on each target UITexture's material from a Gradient over
 * durationTime seconds, scaled by intensity. OnEnable resolves the property ID and collects the
 * textures on the first enable only. Play stamps the start and applies the first colour, and
 * Update samples the gradient, then loops or stops at the end.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUI_TextureMaterialColorAnimation : MonoBehaviour {
	public Gradient colorGradient;

    public float intensity = 1;
	public float durationTime = 1;
    public bool isLoop;
	public bool isPlayOnAwake = true;


	public GameObject[] targets;
	
	float startTime;
	
	private bool bPlaying = false;
    private int colorID = -1;
    /// <summary>
    /// Read only on the first enable, so a later change has no effect.
    /// </summary>
    public string propname = "_Color";
    void Play()
    {
        startTime = Time.time;
        bPlaying = true;
        Update();
	}

    bool isStarted = false;

	void OnEnable() {
        if (isStarted == false)
        {
            isStarted = true;
            colorID = Shader.PropertyToID(propname);
			uiTexs.Clear();
			foreach (GameObject t in targets)
            {
				uiTexs.Add((UITexture)t.GetComponent(typeof(UITexture)));
            }
		}
        
		if(isPlayOnAwake) 
			Play();
	}

	List<UITexture> uiTexs = new List<UITexture>();

	void Update () {
		if(bPlaying) {
            float ct = Time.time - startTime;
            float n = ct / durationTime;
            // When playback stops, this frame still runs with n clamped to 1, so the end colour is
            // written once.
            if (n >= 1)
            {
                if (isLoop)
                {
                    startTime = Time.time;
                }
                else
                {
                    bPlaying = false;
                }
            }

            n = Mathf.Clamp(n, 0, 1);

            // Multiplying by intensity scales all four channels, alpha included: intensity 2 on
            // (0.5, 0.5, 0.5, 1) gives (1, 1, 1, 2).
            Color c = colorGradient.Evaluate(n) * intensity;
            foreach (UITexture ui in uiTexs)
            {
                // Textures whose material lacks the property are skipped.
                if (ui.material.HasProperty(colorID))
                {
                    ui.material.SetColor(colorID, c);
                    // Deactivating and reactivating the object each frame re-runs its enable
                    // callbacks.
                    ui.gameObject.SetActive(false);
                    ui.gameObject.SetActive(true);
                }
            }
		}
	}
}
