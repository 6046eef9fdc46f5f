/*
 * Fades out and then destroys its object over Time seconds. It stays fully opaque for the first
 * half, then alpha falls linearly from 1 to 0 over the second half.
 */
using UnityEngine;
using System.Collections;

public class ScenarioEmoticonControllor : MonoBehaviour 
{
    public float    Time       = 1.0f;
    
	private void Start () 
    {
        StartCoroutine(EmoticonProcess());
	}
	
    private IEnumerator EmoticonProcess()
    {
        float currentT  = 0.0f;

        while(currentT <= Time)
        {
            if(currentT >= Time * 0.5f)
            {
                // E.g. Time = 2 and currentT = 1.5: factor = 1 - (0.5 / 1) = 0.5.
                float factor    = 1.0f - Mathf.Clamp01((currentT - Time * 0.5f) / (Time * 0.5f));

                MeshRenderer mr = this.GetComponent<MeshRenderer>();
                Color color     = mr.material.color;
                color.a         = factor;

                mr.material.color   = color;
            }

            currentT += UnityEngine.Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }
}
