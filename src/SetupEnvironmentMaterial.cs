using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


public class SetupEnvironmentMaterial : MonoBehaviour
{
	protected EnvironmentScript pastScript = null;

	void Start()
	{
		if(pastScript != null)
		{
			EffectController ec = gameObject.GetComponent<EffectController>();
			if (ec) {
				ec.environment = pastScript;
			}
		}
		else
		{
			GameObject environmentObject = GameObject.Find("Environment");
			if(environmentObject)
			{
				EnvironmentScript environment = environmentObject.GetComponent<EnvironmentScript>();
				if(environment)
				{
					environment.SetEnvironmentToGameObject(gameObject);
				}
			}
		}
		gameObject.SendMessage ("UpdateEnvironment", SendMessageOptions.DontRequireReceiver);
		Destroy (this);
	}

	public void SetEvnironmentScript(EnvironmentScript script)
	{
		pastScript = script;
	}
}
