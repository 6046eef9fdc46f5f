/*
 * Drives the colour of each target's UIWidget along a Gradient over durationTime seconds after
 * startDelay. OnEnable collects the widgets once, can blank them to transparent black for the
 * delay, and may start playback. Update samples the gradient by elapsed fraction, restarting when
 * isLoop is set and otherwise holding the end colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUI_ColorAnimation : MonoBehaviour {
	public Gradient colorGradient;
	public float durationTime = 1;
	public bool isPlayOnAwake = true;


	public GameObject[] targets;

	
    public bool isDelayTimeHidden;
    
	public float startDelay;
    public bool isLoop;

	float startTime;
	
	private bool bPlaying = false;

    void Play() {
        startTime = Time.time;
        bPlaying = true;
        // Calls Update directly so the first colour is applied in the same frame as Play.
        Update();
	}

	void OnEnable() {
        // The widget list is built only on the first enable, so later changes to targets are
        // ignored.
        if (!bInitialized)
        {
            bInitialized = true;
            uis.Clear();
            foreach (GameObject t in targets)
            {
                // A target without a UIWidget adds null to the list.
                uis.Add((UIWidget)t.GetComponent(typeof(UIWidget)));
            }
		}

        if (isDelayTimeHidden)
        {
            Color hide = new Color(0, 0, 0, 0);
            foreach (UIWidget ui in uis)
            {
                ui.color = hide;
            }
        }
		if(isPlayOnAwake) 
			Play();
	}


    bool bInitialized = false;
    List<UIWidget> uis = new List<UIWidget>();

	void Update () {
		if(bPlaying) {
            // Before the delay n is negative and colours are left alone, which isDelayTimeHidden
            // relies on. With startDelay 0.5 and durationTime 1, 1 s after Play gives n 0.5.
            float n = (Time.time - startTime - startDelay) / durationTime;
            if (n >= 0 && n <= 1)
            {
                foreach (UIWidget ui in uis)
                {
                    ui.color = colorGradient.Evaluate(n);
                }
			} else if(n > 1)
            {
                if (isLoop)
                {
                    // Restarting from now puts startDelay in front of each loop again.
                    startTime = Time.time;
                    
                }
                else
                {
                    foreach (UIWidget ui in uis)
                    {
                        ui.color = colorGradient.Evaluate(1);
                    }
                    bPlaying = false;
                }
				
			}
		}
	}
}
