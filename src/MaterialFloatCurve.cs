/*
 * Animates a float shader property on the MeshRenderer and SkinnedMeshRenderer materials of this
 * object only, following valueCurve over durationTime after startDelay. Start writes initValue to
 * every material that has the property. Playing starts on Start and on every enable when
 * isPlayOnAwake is set, and the run can loop or destroy the object at its end.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialFloatCurve")]
public class MaterialFloatCurve : MonoBehaviour {

	//float 変化
	private Component[] skinnedMeshs;
	private Component[] meshs;
	public float initValue = 0f;		//開始時の値
	public AnimationCurve valueCurve;	//変化を記録したもの
	public float   durationTime = 1f;

	public float startDelay = 0f;
	public bool isLoop;
	public bool isPlayOnAwake = true;
	public bool isAutoDestruction;
	public bool   isSaturate = false;	//valueを飽和出来る
	public float intensity = 1;
	private float startTime;
	int propertyID = -1;
	/// <summary>
	/// Empty names fall back to this default in Start.
	/// </summary>
	public string propname = "_Value0";
	private bool bPlaying;
	
	void Start () {
		if (propname == string.Empty)
		{
			propname = "_Value0";
		}
		propertyID = Shader.PropertyToID(propname);

		skinnedMeshs = this.transform.GetComponents ( typeof(SkinnedMeshRenderer));
		meshs = this.transform.GetComponents ( typeof(MeshRenderer));
		// 値を変化させるシェーダーマテリアルの数
		int count = 0;
		foreach( SkinnedMeshRenderer sm in skinnedMeshs)
		{
			foreach( Material m in sm.materials)
			{
				if ( m.HasProperty( propertyID))
				{
					count ++;
				}
			}
		}
		foreach( MeshRenderer mm in meshs)
		{
			foreach( Material m in mm.materials)
			{
				if ( m.HasProperty( propertyID))
				{
					count ++;
				}
			}
		}
		foreach( SkinnedMeshRenderer sm in skinnedMeshs)
		{
			foreach( Material m in sm.materials)
			{
				if ( m.HasProperty( propertyID))
				{
					m.SetFloat ( propertyID, initValue );
				}
			}
		}
		foreach( MeshRenderer mm in meshs)
		{
			foreach( Material m in mm.materials)
			{
				if ( m.HasProperty( propertyID))
				{
					m.SetFloat ( propertyID, initValue );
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
		// Applies the first value right away instead of waiting for the next Update.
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
				// With startDelay 0 and durationTime 2, alpha is 0.25 half a second after Play.
				float alpha = ( elapsedTime - startDelay) / durationTime;
				if ( alpha >= 1.0f ){
					if ( isLoop) {
						// Restarting the clock repeats startDelay before each loop.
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
				//補間値を算出する
				float val = valueCurve.Evaluate( alpha ) *  intensity;
				// A curve value of 0.8 with intensity 2 gives 1.6, or 1 when isSaturate is set.
				if ( isSaturate) val = Mathf.Clamp01 (val);
				foreach( SkinnedMeshRenderer sm in skinnedMeshs)
				{
					foreach( Material m in sm.materials)
					{
						if ( m.HasProperty( propertyID))
						{
							m.SetFloat ( propertyID, val);
						}
					}
				}
				foreach( MeshRenderer mm in meshs)
				{
					foreach( Material m in mm.materials)
					{
						if ( m.HasProperty( propertyID))
						{
							m.SetFloat ( propertyID, val );
						}
					}
				}

			}
		}
	}
}
