/*
 * Plays a list of colour gradients, one entry at a time, on a material property of this object's
 * renderers (and its children's when the entry sets withChild). SetMaterialColorGradient selects
 * an entry, gathers the renderers, writes the entry's initColor and plays if isPlayOnAwake is set.
 * Update samples the entry's gradient over its duration after its delay and writes the colour
 * directly, replacing the material's own. A finished entry that does not loop either destroys the
 * object or hands over to the entry named by nextPlayIndex.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialColorGradients")]
public class MaterialColorGradients : MonoBehaviour {
	
	//材質単色変化(真っ白になったり、真っ黒になったり）
	private Component[] skinnedMeshs;
	private Component[] meshs;

	public enum TYPE
	{
		FADE_IN,
		FADE_OUT,
		FADE_IN_OUT,
		FADE_OUT_IN,
	}
	[System.Serializable]
	public class COLOR_GRADIENT
	{
		public Color initColor = Color.white;
		public Gradient colorGradient;
		public float   durationTime = 1f;
		public float intensity = 1f;
		public string propname = "_Color";

		public bool isLoop;
		public float startDelay = 0f;
		public bool withChild;
		/// <summary>
		/// -1 ends the chain; an unset value is 0, so a finished entry restarts entry 0 unless this
		/// is set to -1 or out of range.
		/// </summary>
		public int nextPlayIndex;
	};
	public COLOR_GRADIENT[] gradients;
	public int gradientIndex = 0;

	public bool isPlayOnAwake = true;
	public bool isAutoDestruction;

	private float startTime;
	int colorID = -1;
	private bool bPlaying;
	public void SetMaterialColorGradient( int index)
	{
		// An out-of-range index leaves the current selection and colours untouched.
		if ( index < 0 || index >= gradients.Length)
		{
			return;
		}
		gradientIndex = index;
		colorID = Shader.PropertyToID( gradients[index].propname );
		if ( gradients[index].withChild) {
			skinnedMeshs = this.transform.GetComponentsInChildren( typeof(SkinnedMeshRenderer));
			meshs = this.transform.GetComponentsInChildren ( typeof(MeshRenderer));
		} else {
			skinnedMeshs = this.transform.GetComponents ( typeof(SkinnedMeshRenderer));
			meshs = this.transform.GetComponents ( typeof(MeshRenderer));
		}
		foreach( SkinnedMeshRenderer sm in skinnedMeshs)
		{
			foreach( Material m in sm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					m.SetColor ( colorID, gradients[index].initColor );
				}
			}
		}
		foreach( MeshRenderer mm in meshs)
		{
			foreach( Material m in mm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					m.SetColor ( colorID, gradients[index].initColor );
				}
			}
		}

		if ( isPlayOnAwake)
		{
			Play ();
		}
	}

	void Start () {
		foreach( COLOR_GRADIENT g in gradients)
		{
			if (g.propname == string.Empty)
			{
				// Filled in for every entry before the first selection, so later switches also
				// find a property name.
				g.propname = "_Color";
			}
		}
		SetMaterialColorGradient ( gradientIndex );

	}
	void Play() {
		startTime = Time.time;
		bPlaying = true;
		Update ();
	}
	void OnEnable() {
		if ( isPlayOnAwake)
		{
			Play ();
		}
	}
	void Update () {
		if ( bPlaying)
		{
			// An invalid gradientIndex pauses updates without ending playback.
			if (gradientIndex < 0 || gradientIndex >= gradients.Length)
			{
				return;
			}
			float elapsedTime = Time.time - startTime; 
			if ( gradients[gradientIndex].startDelay < elapsedTime ) {
				// With startDelay 0.5 and durationTime 2, alpha is 0.5 at 1.5 s after Play.
				float alpha = ( elapsedTime - gradients[ gradientIndex].startDelay) / gradients[gradientIndex].durationTime;
				if ( alpha >= 1.0f ){
					if ( gradients[gradientIndex].isLoop) {
						startTime = Time.time;
					} else {
						bPlaying = false;
						if( isAutoDestruction) {
							Destroy( gameObject );
						}else if( gradients[gradientIndex].nextPlayIndex != -1) {
							int nextIndex = gradients[ gradientIndex].nextPlayIndex;
							if ( nextIndex >= 0 && nextIndex < gradients.Length) {
								//再生中のグラデーションを変更する
								SetMaterialColorGradient( nextIndex );
								// SetMaterialColorGradient plays only when isPlayOnAwake is set,
								// so this starts the next entry otherwise; the return skips
								// writing the finished entry's last colour this frame.
								if ( !bPlaying) {
									Play ();
								}
								return;
							}
						}
					}
				}
				//α
				alpha = Mathf.Clamp01( alpha );
				//補間した色を算出する
				Color color = gradients[gradientIndex].colorGradient.Evaluate( alpha ) * gradients[gradientIndex].intensity;
				foreach( SkinnedMeshRenderer sm in skinnedMeshs)
				{
					foreach( Material m in sm.materials)
					{
						if ( m.HasProperty( colorID))
						{
							m.SetColor ( colorID, color);
						}
					}
				}
				foreach( MeshRenderer mm in meshs)
				{
					foreach( Material m in mm.materials)
					{
						if ( m.HasProperty( colorID))
						{
							m.SetColor ( colorID, color );
						}
					}
				}
			}
		}
	}
}
