/*
 * Animates a colour property on this object's renderers (and its children's when withChild is set)
 * by sampling colorGradient over durationTime after startDelay. Start records each matching
 * material's starting colour, or white, and applies initColor times that colour. Each Update then
 * multiplies or adds the gradient colour onto that record. Playing starts on Start and on every
 * enable when isPlayOnAwake is set, and at the end it can loop or destroy the object.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialColorGradient")]
public class MaterialColorGradient : MonoBehaviour {
	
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
	public Color initColor = Color.white;
	public Gradient colorGradient;
	public float   durationTime = 1f;

	public float startDelay = 0f;
	public bool isLoop;
	public bool isPlayOnAwake = true;
	public bool withOriginalColor = true;
	public bool withChild;
	public bool isAutoDestruction;
	public bool isAdditive;
	public float intensity = 1;
	private float startTime;
	int colorID = -1;
	public string propname = "_Color";
	private bool bPlaying;

	Color[] orgColors;

	void Start () {
		if (propname == string.Empty)
			propname = "_Color";
		colorID = Shader.PropertyToID(propname);

		if ( withChild) {
			skinnedMeshs = this.transform.GetComponentsInChildren( typeof(SkinnedMeshRenderer));
			meshs = this.transform.GetComponentsInChildren ( typeof(MeshRenderer));
		} else {
			skinnedMeshs = this.transform.GetComponents ( typeof(SkinnedMeshRenderer));
			meshs = this.transform.GetComponents ( typeof(MeshRenderer));
		}
		// 色を変化させる材質の数
		int count = 0;
		foreach( SkinnedMeshRenderer sm in skinnedMeshs)
		{
			foreach( Material m in sm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					count ++;
				}
			}
		}
		foreach( MeshRenderer mm in meshs)
		{
			foreach( Material m in mm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					count ++;
				}
			}
		}

		// orgColors is indexed by walking skinned renderers, then mesh renderers, through their
		// materials with the same HasProperty filter, so Update must keep this exact order for
		// each index to match its material.
		orgColors = new Color[count];
		count = 0;
		foreach( SkinnedMeshRenderer sm in skinnedMeshs)
		{
			foreach( Material m in sm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					if ( withOriginalColor)
					{
						orgColors[ count] = m.GetColor( colorID);
					} else {
						orgColors[ count] = Color.white;
					}

					m.SetColor ( colorID, initColor * orgColors[ count ++]);
				}
			}
		}
		foreach( MeshRenderer mm in meshs)
		{
			foreach( Material m in mm.materials)
			{
				if ( m.HasProperty( colorID))
				{
					if ( withOriginalColor)
					{
						orgColors[ count] = m.GetColor( colorID);
					} else {
						orgColors[ count] = Color.white;
					}
					m.SetColor ( colorID, initColor * orgColors[ count ++]);
				}
			}
		}


		if ( isPlayOnAwake)
		{
			Play ();
		}
	}
	void Play() {
		startTime = Time.time;
		bPlaying = true;
		// Applies the first frame right away instead of waiting for the next Update.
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
			float elapsedTime = Time.time - startTime; 
			if ( startDelay < elapsedTime ) {
				// With startDelay 0.5 and durationTime 2, alpha is 0.5 at 1.5 s after Play.
				float alpha = ( elapsedTime - startDelay) / durationTime;
				if ( alpha >= 1.0f ){
					if ( isLoop) {
						// Restarting the clock also repeats startDelay before each loop.
						startTime = Time.time;
					} else {
						bPlaying = false;
						if( isAutoDestruction) {
							Destroy( gameObject );
						}
					}
				}
				//α
				alpha = Mathf.Clamp01( alpha );
				//補間した色を算出する
				Color color = colorGradient.Evaluate( alpha ) *  intensity;
				int count = 0;
				foreach( SkinnedMeshRenderer sm in skinnedMeshs)
				{
					foreach( Material m in sm.materials)
					{
						if ( m.HasProperty( colorID))
						{
							// Additive mode adds the gradient colour to the recorded one;
							// otherwise the two are multiplied, so a white record yields the
							// gradient colour itself.
							if (isAdditive)
								m.SetColor ( colorID, orgColors[ count ++] + color );
							else
								m.SetColor ( colorID, orgColors[ count ++] * color );
						}
					}
				}
				foreach( MeshRenderer mm in meshs)
				{
					foreach( Material m in mm.materials)
					{
						if ( m.HasProperty( colorID))
						{
							if (isAdditive)
								m.SetColor ( colorID, orgColors[ count ++] + color );
							else
								m.SetColor ( colorID, orgColors[ count ++] * color );
						}
					}
				}

			}
		}
	}
}
