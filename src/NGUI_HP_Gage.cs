/*
 * Watches the hp sprite's fillAmount each frame and animates effects when it changes. A tip line
 * moves to the fill edge, a light overlay flashes and fades, a shake fires on decrease, and a
 * shadow bar follows the value after a delay. Reset is the shared restart point: it hides the
 * light, snaps shadowAmount and the shadow fill to the current value, and clears bOnProcess.
 * OnEnable calls it, and so do a rise in value and the end of a shadow tween.
 */
using UnityEngine;

public class NGUI_HP_Gage : MonoBehaviour {//HP용으로 짜여 졌지만, 낮은 양을 감소하다가 높은 양이 되면 낮은 양을 따라가는 모든 것에 응용 가능한 인터폴레이션.
    public GameObject hp_object = null;//실제 값으로 있는 게이지.

	public GameObject hp_light_object = null;//빛나는 하얀것.
    public GameObject hp_light_object_mesh = null;//빛나는 하얀것.

	public GameObject shadow_object = null;//지연따라가는 그림자 바. Image Type은 filled여야 겠지.
	
	public GameObject tipLine_object = null;//실제 게이지의 끝에 있는 표시해줄 선.
	public GameObject shadow_tipLine_object = null;


	float oldParentGageAmount;//이전에 설정되었었던 parent의 값.

	float shadowAmount = 0;//실제 그림자의 값.

	/// <summary>
	/// Time a change was last seen. The shadow tween begins shadow_updateRate seconds after it.
	/// </summary>
	float startTime;


    public bool isEnableShake = false;


	public float lighting_duration = 0.35f;


	//shadow_object의 속도를 조절해서 무언가를 표현하고 싶다.
	public float shadow_updateRate = 0.5f;
	/// <summary>
	/// Length of the shadow tween once it starts moving.
	/// </summary>
	public float shadow_duration = 0.25f;
	/// <summary>
	/// A gap between shadow and value of at least this much starts the tween without waiting for
	/// the timeout.
	/// </summary>
	public float shadow_updateMinDelta = 0.15f;
	public float shadow_updateMinRate = 2;//이만큼의 시간동안 업데이트가 없으면 강제 강퇴.

    /// <summary>
    /// On a decrease, the shake scales from shakeMinIntensity at full value to shakeIntensity at
    /// empty; shakeDeadIntensity is used when the value reaches 0.
    /// </summary>
    public float shakeIntensity = 5;
    public float shakeDeadIntensity = 10;
    public float shakeMinIntensity = 2;

	bool bLighting;
	float startLightTime;
	
	
	Color hpLightColor;
	Material hpLightMaterial;

    /// <summary>
    /// OnEnable calls this before Start creates the shake, so shake can still be null here and is
    /// checked first.
    /// </summary>
    void Reset()
    {
        if (hp_light_object)
        {
            hp_light_object.SetActive(false);
            bLighting = false;
            startLightTime = Time.time;
        }

        if (shake)
        {
            shake.Reset();
        }
        
		startTime = Time.time;
		bOnProcess = false;

        if (hp_object)
        {
            // shadowAmount is the tween's starting point, snapped to the current fill.
            shadowAmount = hp_object.GetComponent<UISprite>().fillAmount;
        }
		oldParentGageAmount = shadowAmount;
        if (shadow_tipLine_object)
        {
            shadow_tipLine_object.SetActive(false);
        }
        if (shadow_object)
        {
            shadow_object.GetComponent<UISprite>().fillAmount = shadowAmount;
        }
        
    }
	void OnEnable() {
        Reset();
    }

    void Start()
    {
        if (hp_light_object)
        {
            // hp_light_object_mesh must be set whenever hp_light_object is. Reading material gives
            // it its own instance, and its colour is kept as the full-intensity colour.
            hpLightMaterial = hp_light_object_mesh.GetComponent<MeshRenderer>().material;
            hpLightColor = hpLightMaterial.color;
        }
        
        this.shake = gameObject.AddComponent<ObjectShake>();
        shake.isLocal = true;
    }

    UISprite hpSprite;
    UISprite shadowSprite;

	bool bOnProcess;

    ObjectShake shake = null;

	void Update () {
        // The components are fetched every frame, and both hp_object and shadow_object must be
        // assigned.
        hpSprite = hp_object.GetComponent<UISprite>();
        shadowSprite = shadow_object.GetComponent<UISprite>();

		float value = hpSprite.fillAmount;//실제 값.


		//hp가 변경되었을때의 이벤트.
		if(oldParentGageAmount != value) {

            if (isEnableShake)
            {
                if (oldParentGageAmount > value)//값이 줄었을때.
                {
                    if (value <= 0)
                    {
                        // ObjectShake receives the intensity and a second value together as one
                        // comma-separated string.
                        shake.OnObjectShake(shakeDeadIntensity.ToString() + ",1");
                    }
                    else
                    {
                        // For example, shakeIntensity 5, shakeMinIntensity 2 and value 0.25 give
                        // 0.75 × 3 + 2 = 4.25.
                        float intens = (1.0f - value) * (shakeIntensity - shakeMinIntensity) + shakeMinIntensity;
                        shake.OnObjectShake(intens.ToString() + ",0.5");
                    }
                }
            }
            
		

			if(value <= 0) tipLine_object.SetActive(false);
			else {
				tipLine_object.SetActive(true);
				Vector3 p = tipLine_object.transform.localPosition;
				// Maps the fill to a local x, with 0.5 at 0: width 200 and value 0.75 give 50. The
				// line is then moved left by half its own width minus one.
				p.x = hpSprite.localSize.x * (value - 0.5f);
				p.x -= (tipLine_object.GetComponent<UISprite>().localSize.x / 2.0f - 1);
				tipLine_object.transform.localPosition = p;
			}

             
            #region lighting
            
            if (hp_light_object)
            {
                // Every change restarts the light flash.
                bLighting = true;

                startLightTime = Time.time;

                hp_light_object.SetActive(true);
            }
            #endregion
		
		}

        if (bLighting)
        {
            Vector3 ls = hp_light_object.transform.localScale;
            // The light's x scale follows the value directly.
            ls.x = value;
            hp_light_object.transform.localScale = ls;

            // Fades linearly: with lighting_duration 0.35, intensity is 0.5 at 0.175 s after the
            // change.
            float intensity = 1.0f - (Time.time - startLightTime) / lighting_duration;
            if (intensity <= 0)
            {
                hp_light_object.SetActive(false);
                bLighting = false;
            }
            else
            {
                // Dimmed further at high fill: value 1 keeps a quarter of the intensity and value
                // 0 keeps all of it.
                intensity *= (1.0f - (value * 0.75f));

                Color hpLightColor = new Color(this.hpLightColor.r * intensity,
                    this.hpLightColor.g * intensity,
                    this.hpLightColor.b * intensity,
                    this.hpLightColor.a);

                hpLightMaterial.color = hpLightColor;
            }
        }

        //무언가 새로 변경점이 발생했으나, 이를 종료할 이펙트는 켜지지 않은 상태. 즉, 이펙트를 시작해준다.
        if(bOnProcess == false && oldParentGageAmount != value) {
            // A change while idle only records the value and restarts the clock. Steady changes
            // therefore keep delaying the timeout trigger until the gap reaches
            // shadow_updateMinDelta.
            startTime = Time.time;
            oldParentGageAmount = value;
            return;
        }
        oldParentGageAmount = value;

        //동시에 bar가 증가(lerp)하면서, 기존 bar count(fillAmount)가 감소(lerp)한 경우를 체크한다.
        if (shadowSprite.fillAmount < value || shadowAmount < value)
        {
            // When the value rises above the shadow, the shadow snaps up through Reset instead of
            // tweening; it only animates downward.
            Reset();
        }

        //무언가 새로 변경점이 발생했으나, 이를 종료할 이펙트는 켜지지 않은 상태. 즉, 이펙트를 시작해준다.
        if (bOnProcess == false)
        {
            // Starts the tween when the value is empty, when the gap reaches
            // shadow_updateMinDelta, or when nothing started it within shadow_updateMinRate
            // seconds.
            if (value <= 0 
                || Mathf.Abs(shadowAmount - value) >= shadow_updateMinDelta 
                || Time.time - startTime > shadow_updateMinRate)
            {
                if (Time.time - startTime > shadow_updateMinRate)
                {
                    // On the timeout path the start is pushed forward, so the tween begins 2 ×
                    // shadow_updateRate seconds from now (1 s with the default 0.5).
                    startTime = Time.time + shadow_updateRate;
                }
                bOnProcess = true;
                shadow_tipLine_object.SetActive(true);
                
            }
            
        }

        //이펙트가 실행중이라면, 값을 조절해준다
        if (bOnProcess)
        {
            // shadowTime stays negative for shadow_updateRate seconds after startTime, so the
            // shadow holds still; it then runs from 0 to 1 over shadow_duration.
            float shadowTime = (Time.time - startTime - shadow_updateRate) / shadow_duration;

            if (shadowTime > 0)
            {
                if (shadowTime >= 1)
                {
                    // Reaching the end calls Reset, which snaps the shadow to the value and clears
                    // bOnProcess.
                    Reset();
                }
                else
                {
                    // The square root makes the shadow move fast first and then slow down: a
                    // quarter of the time covers half the gap.
                    shadowTime = Mathf.Pow(shadowTime, 0.5f);
                    shadowSprite.fillAmount = Mathf.Lerp(shadowAmount, value, shadowTime);
                }

            }

            Vector3 pt = shadow_tipLine_object.transform.localPosition;
            // Uses the same mapping as the main tip line, driven by the shadow fill.
            pt.x = shadowSprite.localSize.x * (shadowSprite.fillAmount - 0.5f);
            pt.x -= (shadow_tipLine_object.GetComponent<UISprite>().localSize.x / 2.0f - 1);
            shadow_tipLine_object.transform.localPosition = pt;
        }


	}
}
