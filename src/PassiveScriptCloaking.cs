/*
 * Extends the passive fields with cloaking settings and defines no behavior of its own.
 */
using UnityEngine;

public class PassiveScriptCloaking : PassiveScript
{ 
	public Shader	InvisibleShader;
	public GameObject	VisibleEffect;
	public float	DotHealAmount = 0.03f;
	public float	ChargeSPSpeed = 2.0f;
}
