/*
 * Scales the _Color of the materials found under this object at Start by a fade factor t, applied
 * in RGB, alpha or both. Play enters START, and t rises from 0 to 1 over start_durationTime; it
 * then idles until Stop is called, or stops at once. Stop enters STOP, and t falls from 1 to 0
 * over end_durationTime, after which playback ends and the object may be destroyed. Each written
 * colour is the colour captured at Start multiplied by the fade colour.
 */
using UnityEngine;

public class MaterialFade : ObjectAnimator
{
	public FADE_TYPE fade_type;
	
	public float start_durationTime = 1;
	public float end_durationTime = 1;
	
	public bool withChildObjects = true;

	public bool isAutoDestruction = false;
	public bool isWaitStopMessage = true;

	STATE state = STATE.STOP;

	struct MATERIAL
	{
		public Material mat;
		public Color orgColor;
	}
	/// <summary>
	/// Holds only materials that have _Color, each paired with its colour at Start.
	/// </summary>
	MATERIAL[] materials;
	int colorID;
	int matCount;

	float startTime;

	public	enum FADE_TYPE
	{
		NONE,
		RGB,
		ALPHA,
		RGBA
	}

	void Start()
	{
		colorID = Shader.PropertyToID( "_Color" );

		MeshRenderer[] mrs = 
			gameObject.GetComponentsInChildren<MeshRenderer>();
		SkinnedMeshRenderer[] smrs = 
			gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		TrailRenderer[] tr = 
			gameObject.GetComponentsInChildren<TrailRenderer>();
		ParticleSystem[] ps = 
			gameObject.GetComponentsInChildren<ParticleSystem>();

		// The first pass counts every material to size the array. Materials without _Color are
		// skipped when filling, so trailing entries keep a null mat, which the check before
		// SetColor skips.
		foreach( ParticleSystem t in ps )
		{
			matCount += t.renderer.materials.Length;
		}

		foreach( TrailRenderer t in tr )
		{
			matCount += t.materials.Length;
		}

		foreach( MeshRenderer t in mrs )
		{
			matCount += t.materials.Length;
		}
		
		foreach( SkinnedMeshRenderer t in smrs )
		{
			matCount += t.materials.Length;
		}
		
		materials = new MATERIAL[matCount];
		
		int n = 0;

		foreach( ParticleSystem t in ps )
		{	
			foreach( Material o in t.renderer.materials )
			{
				if( o.HasProperty( colorID ) == true )
				{
					materials[n].mat = o;
					materials[n].orgColor = o.GetColor(colorID);
					n++;
				}
			}
		}

		foreach( TrailRenderer t in tr )
		{	
			foreach( Material o in t.materials )
			{
				if( o.HasProperty( colorID ) == true )
				{
					materials[n].mat = o;
					materials[n].orgColor = o.GetColor(colorID);
					n++;
				}
			}
		}
		
		foreach( MeshRenderer t in mrs )
		{	
			foreach( Material o in t.materials )
			{
				if( o.HasProperty( colorID ) == true )
				{
					materials[n].mat = o;
					materials[n].orgColor = o.GetColor(colorID);
					n++;
				}
			}
		}
		
		foreach( SkinnedMeshRenderer t in smrs )
		{
			foreach( Material o in t.materials )
			{
				if( o.HasProperty( colorID ) == true )
				{
					materials[n].mat = o;
					materials[n].orgColor = o.GetColor(colorID);
					n++;
				}
			}
		}

	}


	void OnEnable()
	{
		if( isPlayOnAwake == true )
		{
			Play();
		}
	}

	public 	override void Play()
	{
		state = STATE.START;
		isPlaying = true;
		startTime = Time.time;
	}
	
	/// <summary>
	/// Overrides the base Stop without using isUntilEnd, so the fade-out begins now and t restarts
	/// from 1.
	/// </summary>
	public override void Stop()
	{
		state = STATE.STOP;
		startTime = Time.time;
	}	
	enum STATE
	{
		START,
		STOP,
		IDLE,
		END
	}
	void Update()
	{
		if( isPlaying == true )
		{

			// IDLE and END write nothing, so the colours keep their last values.
			if( state != STATE.END && state != STATE.IDLE )
			{
				Color f = Color.white;
				float t = 0;
				
				if( state == STATE.START)
				{
					
					// With start_durationTime 2, one second after Play t is 0.5.
					t = (Time.time - startTime)/start_durationTime;
					if( t >= 1 )
					{
						t = 1;
						if( isWaitStopMessage == true)
						{
							state = STATE.IDLE;
						}
						else
						{
							// Stop sets STOP, so the block below runs this same frame with zero
							// elapsed time and t = 1.
							Stop();
						}
					}	
				}
				
				
				if( state == STATE.STOP )
				{
					// With end_durationTime 2, half a second after Stop t = 1 - 0.25 = 0.75.
					t = (Time.time - startTime)/end_durationTime;
					t = 1-t;
					if( t <= 0)
					{
						state = STATE.END; 
						t = 0;
						isPlaying = false;
						if( isAutoDestruction == true )
						{
							Destroy(gameObject);
						}
					}
				}
				
				
				switch(fade_type)
				{
				// Returns before any colour is written, but the state changes above still take
				// place.
				case FADE_TYPE.NONE:
					
					return;
				case FADE_TYPE.RGB:
					
					// f starts as white, so RGB keeps alpha at 1 and ALPHA keeps the colour
					// channels at 1.
					f.r = f.g= f.b = t;
					
					break;
				case FADE_TYPE.ALPHA:
					
					f.a = t;
					
					break;
				case FADE_TYPE.RGBA:
					
					// RGBA scales both colour and alpha by t.
					f.r = f.g = f.b = f.a = t;
					break;
				}
				
				foreach( MATERIAL m in materials )
				{
					Color o = m.orgColor;

					// Multiplies each channel: an original alpha of 1 with ALPHA at t 0.5 gives
					// 0.5.
					o *= f;
					if( m.mat != null ) // 재질이 중간에 삭제되면 null이 된다.
						m.mat.SetColor( colorID, o );
				}
			}
			

		}
		
	}
	

}
