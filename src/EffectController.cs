/*
 * Drives a character's visual and audio feedback: stone and frozen material blends, hit and impact
 * colour flashes, a pulsing low-health tint, a death dissolve, indexed attached effects, sounds,
 * and timed state markers. Start collects every child renderer, saves their material instances,
 * finds the environment and pre-builds the non-dynamic attached effects into instanceEffects at
 * matching indices. Each frame, Update advances the status blend, turns off effects whose recorded
 * state no longer matches PC.StateName, then writes colours and lightmap settings into every
 * renderer's material. PC is found in Start and dereferenced by Update and most handlers, so Start
 * must run before them.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectController : MonoBehaviour {

    
    /// <summary>
    /// Instantiated in OnPreDead at the character's position, then sent SetTarget with this object
    /// and SetSize with half of PC.skinHeight.
    /// </summary>
    public UnityEngine.GameObject deathEffect;
    /// <summary>
    /// OnPreDead puts this shader on each skinned material; Update fades the alpha of any material
    /// using it over the second after deathTime.
    /// </summary>
    public Shader DeathShader;
    /// <summary>
    /// Instantiated once in Start as a child; its EffectCharacterState component shows and ends the
    /// Groggy, Vengeance, Aggro, Defense and AttackUp markers.
    /// </summary>
    public GameObject stateEffect;
    /// <summary>
    /// Indexed directly by slot in OnSkill; the talk, move, attack and hit arrays are sampled at
    /// random instead.
    /// </summary>
    public AudioClip[] skillSounds;
    public AudioClip[] talkSounds;
    public AudioClip[] moveSounds;
    public AudioClip[] attackSounds;
    public AudioClip[] hitSounds;
    public AudioClip winSound;
    public AudioClip loseSound;
    public AudioClip deathSound;    
    /// <summary>
    /// Instantiated in Start at capsule height above the character plus the prefab's own position,
    /// then hidden until Update sees a health warning.
    /// </summary>
    public GameObject HealthWarningPrefab;
    public GameObject centerObject;
    public GameObject[] hitEffects;
    /// <summary>
    /// UpdateStatusMaterial uses entry 0 while PC.IsStone is set and entry 1 while PC.IsFrozen is
    /// set.
    /// </summary>
    public StatusMaterial[] StatusMaterials;
    /// <summary>
    /// Fresh copies of the chosen StatusMaterials entry, textured like the character; they stay in
    /// place after the status ends so the fade-out can still use them.
    /// </summary>
    StatusMaterial CurrentStatus;
    /// <summary>
    /// Blend amount from 0 to 1, rising by Time.deltaTime while a status is active and falling
    /// otherwise, so a full blend in or out takes one second.
    /// </summary>
    float StatusProgress = 0.0f;
    /// <summary>
    /// Replaced in Start with all child renderers, so values set in the inspector are overwritten.
    /// </summary>
    public SkinnedMeshRenderer[] skinnedMeshes;
    public MeshRenderer[] meshes;
    /// <summary>
    /// Per-renderer instances captured by SaveMaterials; ResetMaterial restores them by index, so
    /// these arrays must keep the same length and order as skinnedMeshes and meshes.
    /// </summary>
    Material[] savedSkinnedMeshMaterials;
    Material[] savedMeshMaterials;
    /// <summary>
    /// Effect settings; entry i pairs with instanceEffects[i], and the index passed to EffectOn and
    /// EffectOff refers to both lists.
    /// </summary>
    public List<AttachedEffect> attachedEffects = new List<AttachedEffect>();
    protected List<GameObject> instanceEffects = new List<GameObject>();
    /// <summary>
    /// -1 means no status; otherwise an index into StatusMaterials.
    /// </summary>
    int CurrentStatusIndex = -1;
    [System.Serializable]
    public struct StatusMaterial
    {
        public Material BaseMaterial;
        public Material ProgressMaterial;
        public GameObject Effect;        
    }

    public Vector3 CenterPosition
    {
        // Uses the centre bone when Start found one, otherwise the transform plus the capsule's
        // centre.
        get { return (centerObject != null) ? centerObject.transform.position : transform.position + CenterOffset; }
    }
    public Vector3 Height
    {
        // Despite its name this returns a position: the top of the character, PC.skinHeight above
        // the transform, where state markers are created.
        get { return transform.position + Vector3.up * ((PC != null)?PC.skinHeight:0.0f); }
    }

    CapsuleCollider characterCapsule = null;
    Vector3 CenterOffset = Vector3.zero;
    /// <summary>
    /// Both hold the absolute Time.time at which the matching flash reaches zero.
    /// </summary>
    float impactTime = 0.0f;
    float hitTime = 0.0f;

    PlayerController PC = null;
    public EnvironmentScript environment;
    EffectCharacterState characterStateEffect = null;
    GameObject healthWarning = null;
    /// <summary>
    /// True while renderers share a status material; Update then writes to sharedMaterial instead
    /// of each renderer's own instance.
    /// </summary>
    bool bUpdatedMaterial = false;
    
    /// <summary>
    /// Unscaled time before which OnMove plays no further sound.
    /// </summary>
    float lastMoveSoundTime = 0;

    /// <summary>
    /// Copies effect settings from another controller by index. When the counts differ the list is
    /// rebuilt with blank entries of the original's length, so every index is valid in the loop
    /// below.
    /// </summary>
    public void ApplyCostumeEffectData(EffectController original)
    {
        if(attachedEffects == null)
        {
            attachedEffects = new List<AttachedEffect>();
        }
        if(attachedEffects != null && original.attachedEffects != null && attachedEffects.Count != original.attachedEffects.Count)
        {
            Debug.LogError("[ApplyCostumeEffectData] name : " + gameObject.name + " and name : " + original.gameObject.name + " are different!.");
            attachedEffects.Clear();
            for(int i=0;i<original.attachedEffects.Count;++i)
            {
                attachedEffects.Add(new AttachedEffect());
            }
        }

        for (int i = 0; i < original.attachedEffects.Count; i++)
        {
            // 코스튬이랑 상관없이 붙어다녀야할 이펙트라면 스킵. 계승하면 변경해버림.
            if (attachedEffects[i].bNoChangeCosutme == true)
                continue;

            AttachedEffect oae = original.attachedEffects[i];
            attachedEffects[i].effectObject = oae.effectObject;
            attachedEffects[i].enable = oae.enable;
            attachedEffects[i].world = oae.world;
            attachedEffects[i].dyanmic = oae.dyanmic;
            attachedEffects[i].bNoChangeCosutme = oae.bNoChangeCosutme;
            if(oae != null && oae.parentObject != null)
            {
                // Parents are matched by name under this object, so only the name of the
                // original's parent carries over; if no child has that name the previous
                // parentObject stays.
                GameObject tParent = UtilFunctions.FindChild(gameObject, oae.parentObject.name, true);
                if (tParent != null)
                {
                    attachedEffects[i].parentObject = tParent;
                }
            }
        }
    }

    /// <summary>
    /// Records the index even when it is out of range, then builds new copies of the entry's
    /// materials that take the main texture of the first child skinned mesh, which must exist.
    /// </summary>
    void SetStatusMaterial(int i)
    {
        // Cleared before the swap; UpdateStatusMaterial sets it again through UpdateMaterial in
        // the same frame when there is a blend to show.
        bUpdatedMaterial = false;
        CurrentStatusIndex = i;

        if (0 <= i &&
            i < StatusMaterials.Length)
        {
            DestroyStatusMaterial();

            SkinnedMeshRenderer skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            StatusMaterial status = StatusMaterials[i];

            if (status.BaseMaterial != null)
            {
                CurrentStatus.BaseMaterial = new Material(status.BaseMaterial);
                CurrentStatus.BaseMaterial.mainTexture = skinnedMeshRenderer.material.mainTexture;
            }

            if (status.ProgressMaterial != null)
            {
                CurrentStatus.ProgressMaterial = new Material(status.ProgressMaterial);
                CurrentStatus.ProgressMaterial.mainTexture = skinnedMeshRenderer.material.mainTexture;

                // Carries the character's specular and rim values into the progress material so
                // the blend starts from the same look; each is copied only if the current material
                // has that property.
                string[] propertyNames = {"_SpecPower", "_SpecIntensity", "_RimIntensity", "_RimPower"};
                foreach(string propertyName in propertyNames){
                    if (skinnedMeshRenderer.sharedMaterial.HasProperty(propertyName) == true)
                    {
                        CurrentStatus.ProgressMaterial.SetFloat(propertyName, skinnedMeshRenderer.material.GetFloat(propertyName));
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Puts one shared material on every renderer, then reapplies the environment because the new
    /// material does not yet carry its settings.
    /// </summary>
    void UpdateMaterial(Material material)
    {
        bUpdatedMaterial = true;

        foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshes)
        {
            meshRenderer.sharedMaterial = material;
        }

        foreach (MeshRenderer meshRenderer in meshes)
        {
            meshRenderer.sharedMaterial = material;
        }

        UpdateEnvironment();
    }

    /// <summary>
    /// Restores the saved instances by index; it does nothing unless a status material is in place,
    /// so calling it every frame at zero progress costs nothing.
    /// </summary>
    void ResetMaterial()
    {
        if (bUpdatedMaterial == true)
        {
            for (int i = 0; i < skinnedMeshes.Length; ++i)
            {
                skinnedMeshes[i].material = savedSkinnedMeshMaterials[i];
            }

            for (int i = 0; i < meshes.Length; ++i)
            {
                meshes[i].material = savedMeshMaterials[i];
            }

            bUpdatedMaterial = false;
        }
    }

    /// <summary>
    /// Stone wins over frozen when both are set. For example, when stone starts, index 0 is chosen,
    /// progress climbs from 0 to 1 over a second with the progress material's _Progress following
    /// it, and at exactly 1 the base material takes over; when stone clears, progress falls back
    /// through the progress material and at 0 the saved materials return.
    /// </summary>
    void UpdateStatusMaterial()
    {
        if (PC.IsStone == true)
        {
            if (CurrentStatusIndex != 0)
                SetStatusMaterial(0);
        }
        else if (PC.IsFrozen == true)
        {
            if (CurrentStatusIndex != 1)
                SetStatusMaterial(1);
        }
        if (PC.IsStone == false && PC.IsFrozen == false)
            CurrentStatusIndex = -1;

        if (0 <= CurrentStatusIndex)        
            StatusProgress = Mathf.Clamp01(StatusProgress + Time.deltaTime);            
        else
            StatusProgress = Mathf.Clamp01(StatusProgress - Time.deltaTime);

        if (StatusProgress < 1.0f &&
            (CurrentStatus.ProgressMaterial != null))
        {
            if (0.0f < StatusProgress)
            {
                CurrentStatus.ProgressMaterial.SetFloat("_Progress", StatusProgress);
                UpdateMaterial(CurrentStatus.ProgressMaterial);
            }
            else
            {
                ResetMaterial();
            }
        }
        else if (StatusProgress == 1.0f)
        {
            UpdateMaterial(CurrentStatus.BaseMaterial);
        }
    }

    
    /// <summary>
    /// For clones whose name starts with "Mark_", the child "P" is active only when this object is
    /// tagged "Player" and "M" only when it is tagged "Monster"; any other tag hides both.
    /// </summary>
    void UpdateMarkEffect(GameObject go)
    {
        if (go != null && go.name.StartsWith("Mark_") == true)
        {
            GameObject PGameObject = UtilFunctions.FindChild(go, "P", true);
            GameObject MGameObject = UtilFunctions.FindChild(go, "M", true);

            if (PGameObject != null)
                PGameObject.SetActive(CompareTag("Player"));
            if (MGameObject != null)
                MGameObject.SetActive(CompareTag("Monster"));
        }
    }

    /// <summary>
    /// Unity calls this after a scene loads, so the environment is looked up and applied again.
    /// </summary>
    void OnLevelWasLoaded()
    {
        UpdateEnvironment();
    }

    /// <summary>
    /// Looks the environment up by object name, then by tag, and keeps the first one found; without
    /// one, nothing is applied here and Update writes no colours.
    /// </summary>
    void UpdateEnvironment()
    {
        if (environment == null)
        {
            GameObject environmentObject = GameObject.Find("Environment");
            if (environmentObject == null)
            {
                environmentObject = GameObject.FindGameObjectWithTag("Environment");
            }

            if (environmentObject != null)
            {
                environment = environmentObject.GetComponent<EnvironmentScript>();
            }
        }

        if (environment != null)
        {
            environment.SetEnvironmentToGameObject(gameObject);
        }
    }

    /// <summary>
    /// The order matters: renderers are gathered before UpdateEnvironment and SaveMaterials, so
    /// saved materials already carry the environment settings.
    /// </summary>
    void Start()
    {
        characterCapsule = GetComponent<CapsuleCollider>();
        if (characterCapsule != null)
        {
            CenterOffset = characterCapsule.center;
        }

        PC = GetComponent<PlayerController>();

        if (stateEffect != null)
        {
            GameObject effect = Instantiate(stateEffect) as GameObject;
            effect.transform.parent = gameObject.transform;
            characterStateEffect = effect.GetComponent<EffectCharacterState>();
        }
        else
        {
            Debug.LogWarning("stateEffect is Null: " + gameObject.name);
        }

        if (HealthWarningPrefab)
        {
            // Reads characterCapsule.height, so a HealthWarningPrefab requires a CapsuleCollider
            // on the same object.
            healthWarning = Instantiate(HealthWarningPrefab, gameObject.transform.position + new Vector3(0.0f, characterCapsule.height, 0.0f) + HealthWarningPrefab.transform.position,
                                        HealthWarningPrefab.transform.rotation) as GameObject;
            healthWarning.transform.parent = gameObject.transform;
            healthWarning.SetActive(false);
        }

        if (centerObject == null)
        {
            // Names are tried in order and the first child found wins.
            string[] boneName = { "Bip001 Spine2", "Bip001 Spine1", "Bip001" };

            foreach (string bolbnName in boneName)
            {
                centerObject = UtilFunctions.FindChild(gameObject, bolbnName, false);
                if (centerObject)
                {
                    break;
                }
            }
        }

        skinnedMeshes = GetComponentsInChildren<SkinnedMeshRenderer>();
        meshes = GetComponentsInChildren<MeshRenderer>();

        UpdateEnvironment();
        SaveMaterials();
        
        // Adds exactly one instanceEffects entry per attachedEffects entry, null where nothing is
        // pre-built, so indices stay aligned for EffectOn and EffectOff.
        for (int i = 0; i < attachedEffects.Count; ++i)
        {
            GameObject instanceEffect = null;
            if (attachedEffects[i].effectObject != null &&
                attachedEffects[i].dyanmic == false)
            {
                instanceEffect = UtilFunctions.MakeClone(attachedEffects[i].effectObject, true);
                instanceEffect.SetActive(attachedEffects[i].enable);

                GameObject parentObject = (attachedEffects[i].parentObject) ? attachedEffects[i].parentObject : gameObject;
                instanceEffect.transform.parent = parentObject.transform;
                // Local pose is copied from the source object so the clone sits at the same offset
                // under whichever parent is chosen.
                instanceEffect.transform.localPosition = attachedEffects[i].effectObject.transform.localPosition;
                instanceEffect.transform.localRotation = attachedEffects[i].effectObject.transform.localRotation;
                instanceEffect.transform.localScale = attachedEffects[i].effectObject.transform.localScale;

                // World effects are posed relative to the parent and then detached, so they keep
                // that starting pose but no longer follow the character.
                if (attachedEffects[i].world == true)
                {
                    instanceEffect.transform.parent = null;
                }

                UpdateMarkEffect(instanceEffect);
            }

            instanceEffects.Add(instanceEffect);
        }
    }

    void DestroyStatusMaterial()
    {
    }

    /// <summary>
    /// Destroys the pre-built and stored instances; dynamic clones are never stored in
    /// instanceEffects, so they are not destroyed here.
    /// </summary>
    void OnDestroy()
    {        
        DestroyStatusMaterial();

        foreach(GameObject instanceEffect in instanceEffects)
        {
            Destroy(instanceEffect);
        }

        instanceEffects.Clear();
    }

    /// <summary>
    /// Reading .material makes Unity give each renderer its own instance, which is what
    /// ResetMaterial later puts back.
    /// </summary>
    void SaveMaterials()
    {
        if (skinnedMeshes != null)
        {
            savedSkinnedMeshMaterials = new Material[skinnedMeshes.Length];
            for (int i = 0; i < skinnedMeshes.Length; ++i)
            {                
                savedSkinnedMeshMaterials[i] = skinnedMeshes[i].material;
            }
        }

        if (meshes != null)
        {
            savedMeshMaterials = new Material[meshes.Length];
            for (int i = 0; i < meshes.Length; ++i)
            {
                savedMeshMaterials[i] = meshes[i].material;
            }
        }
    }
 
    void UpdateStatus()
    {
        UpdateStatusMaterial();
    }


    /// <summary>
    /// Maps an effect index to the hash of PC.StateName at the moment EffectOn ran; an index
    /// present here cannot be turned on again until it is removed.
    /// </summary>
    protected Dictionary<int, int> ActiveEffectHash = new Dictionary<int, int>();

    void Update()
    {
        UpdateStatus();

        UpdateActiveEffect();

        // The ratio is the time left divided by the flash length. For example, 0.15 s after OnHit
        // sets hitTime to now plus 0.3, hitRatio is 0.15 / 0.3 = 0.5.
        float hitRatio = Mathf.Clamp((hitTime > Time.time) ? (hitTime - Time.time) / 0.3f : 0.0f, 0.0f, 1.0f);
        // The divisor stays at 0.5 whatever OnImpactTime received, so with OnImpactTime(2) the
        // ratio is clamped at 1 for 1.5 s and then fades over the last 0.5 s.
        float impactRatio = Mathf.Clamp((impactTime > Time.time) ? (impactTime - Time.time) / 0.5f : 0.0f, 0.0f, 1.0f);

        Color AdditiveColor = Color.black;
        // A hit adds half-strength red on a Player and half-strength white on anything else, and
        // an impact adds another half-strength white, so both together can reach full white.
        AdditiveColor = ((CompareTag("Player"))?Color.red:Color.white) * 0.5f * hitRatio + Color.white * 0.5f * impactRatio;
        
        Color MultiplyColor = Color.white;

        if (PC.IsHealthWarn == true && CompareTag("Player"))
        {
            if (healthWarning && healthWarning.activeSelf == false)
            {
                OnHealthWarningStart();
            }

            // Sin at 8 radians per second repeats about every 0.79 s, swinging the tint between
            // plain white and (1, 0.2, 0.2).
            MultiplyColor = Color.Lerp(MultiplyColor, new Color(1.0f, 0.2f, 0.2f), 0.5f + 0.5f * Mathf.Sin(Time.time * 8.0f));
        }
        else if (healthWarning && healthWarning.activeSelf == true)
        {
            OnHealthWarningEnd();
        }

        if (PC.IsDead == true)
        {            
            // Goes from 1 at the moment of death to 0 one second later and is written as alpha to
            // materials that use DeathShader.
            float dissolveValue = 1.0f - Mathf.Clamp01(Time.time - deathTime);
            if (DeathShader)
            {
                foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshes)
                {
                    if (meshRenderer.material.shader == DeathShader)
                    {
                        meshRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, dissolveValue);
                    }
                }
            }

        }

        if (skinnedMeshes != null && environment != null)
        {
            foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshes)
            {
                // While a status material is shared, writing to sharedMaterial avoids creating a
                // separate instance for each renderer.
                Material material = bUpdatedMaterial ? meshRenderer.sharedMaterial : meshRenderer.material;
                material.SetColor("_MultiplyColor", MultiplyColor);
                material.SetColor("_AdditiveColor", AdditiveColor);
                material.SetTextureOffset("_LightMapTex", environment.LightMapOffset);
                material.SetTextureScale("_LightMapTex", environment.LightMapTiling);
            }
        }

        if (meshes != null && environment != null)
        {
            foreach (MeshRenderer mesh in meshes)
            {
                Material material = bUpdatedMaterial ? mesh.sharedMaterial : mesh.material;
                material.SetColor("_MultiplyColor", MultiplyColor);
                material.SetColor("_AdditiveColor", AdditiveColor);
                material.SetTextureOffset("_LightMapTex", environment.LightMapOffset);
                material.SetTextureScale("_LightMapTex", environment.LightMapTiling);
            }
        }
    }

    void CameraShake(float intensity)
    {
        // Uses SendMessage's default options, so Unity logs an error if the camera has no SetShake
        // receiver.
        GameObject mainCameraGameObject = GameObject.FindGameObjectWithTag("MainCamera");
        if (mainCameraGameObject)
        {
            mainCameraGameObject.SendMessage("SetShake", intensity);
        }        
    }

    /// <summary>
    /// Expects "intensity,times", for example "0.5,2" gives 0.5 and 2; a value float.Parse cannot
    /// read throws, and a missing second value throws on vals[1].
    /// </summary>
    void OnShake(string intensity_times)
    {
        string[] vals = intensity_times.Split(',');
        float intensity = float.Parse(vals[0]);
        float times = float.Parse(vals[1]);

        CameraController cc = UnityEngine.Camera.main.GetComponent<CameraController>();
        if (cc != null)
        {
            cc.SetShakeIntensity(intensity, times);
        }        
    }

    /// <summary>
    /// Same "intensity,length" format as OnShake, passed on to the battle's slow motion.
    /// </summary>
    void OnSlomo(string intensity_times)
    {
        string[] vals = intensity_times.Split(',');
        float intensity = float.Parse(vals[0]);
        float length = float.Parse(vals[1]);

        Battle battle = UtilFunctions.GetBattleScript();
        if (battle != null)
        {
            battle.SetSlomo(intensity, length, false);
        }        
    }

    void OnSkillFocus(string intensity_times)
    {
    }

    /// <summary>
    /// Returns early when the index is already active, out of range for either list, or has no
    /// effect object. Dynamic entries, and entries with no stored instance, get a new clone on each
    /// call; a non-dynamic clone is stored for reuse. The effect is then activated, its player
    /// components started, and pointed at the attack target's centre.
    /// </summary>
    void EffectOn(int index)
    {
        if (ActiveEffectHash.ContainsKey(index) == true)
        {
            return;
        }

        if (0 > index || index >= instanceEffects.Count || index >= attachedEffects.Count)
        {
            return;
        }

        if (attachedEffects[index] == null || attachedEffects[index].effectObject == null)
        {
            return;
        }

        GameObject effect = null;
        if (attachedEffects[index].dyanmic == true ||
            instanceEffects[index] == null)
        {
            GameObject makedClone = UtilFunctions.MakeClone(attachedEffects[index].effectObject, false);
            if (makedClone == null)
                return ;
            
            makedClone.SetActive(attachedEffects[index].enable);

            GameObject parentObject = (attachedEffects[index].parentObject) ? attachedEffects[index].parentObject : gameObject;
            makedClone.transform.parent = parentObject.transform;
            makedClone.transform.localPosition = attachedEffects[index].effectObject.transform.localPosition;
            makedClone.transform.localRotation = attachedEffects[index].effectObject.transform.localRotation;
            makedClone.transform.localScale = attachedEffects[index].effectObject.transform.localScale;
            if (attachedEffects[index].world == true)
            {
                makedClone.transform.parent = null;
            }

            UpdateMarkEffect(makedClone);
            
            effect = makedClone;
            // Only non-dynamic clones are stored, so a dynamic effect is never reused and never
            // reaches EffectOff.
            if (instanceEffects[index] == null &&
                attachedEffects[index].dyanmic == false)
            {
                instanceEffects[index] = makedClone;
            }
            
        }
        else
        {
            effect = instanceEffects[index];
        }

        // A stored world effect is snapped back to the parent's current pose each time it is
        // turned on before being detached again.
        if (attachedEffects[index].world == true)
        {
            GameObject parentObject = (attachedEffects[index].parentObject) ? attachedEffects[index].parentObject : gameObject;
            effect.transform.parent = parentObject.transform;
            effect.transform.localPosition = attachedEffects[index].effectObject.transform.localPosition;
            effect.transform.localRotation = attachedEffects[index].effectObject.transform.localRotation;
            effect.transform.localScale = attachedEffects[index].effectObject.transform.localScale;
            effect.transform.parent = null;
        }

        if (effect.activeSelf == false)
        {
            effect.SetActive(true);
        }

        ParticleSystem particle = effect.GetComponent<ParticleSystem>();
        
        EffectPlayStop stop = effect.GetComponent<EffectPlayStop>();
        ParticleTerminator terminator = effect.GetComponent<ParticleTerminator>();
        
        if (terminator)
        {
            terminator.Play();
        }
        if (particle)
        {
            particle.Play();
        }
        if (stop)
        {
            stop.Play();
        }

        if (effect && PC.attackTarget)
        {
            EffectController attackTarget = PC.attackTarget.GetComponent<EffectController>();
            if (attackTarget)
            {
                effect.SendMessage("SetTarget", attackTarget.centerObject, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Only non-dynamic effects with a non-empty state name are recorded, so dynamic effects
        // can be triggered again at once and are never turned off by state changes.
        if (attachedEffects[index].dyanmic == false &&
            PC != null &&
            string.IsNullOrEmpty(PC.StateName) == false)
        {
            ActiveEffectHash.Add(index, PC.StateName.GetHashCode());
        }
    }

    /// <summary>
    /// Acts only on recorded indices and always removes the record. Each player component present
    /// is stopped; trail effects and effects with no known component are deactivated instead.
    /// </summary>
    void EffectOff(int index)
    {
        if (ActiveEffectHash.ContainsKey(index) == false)
        {
            return;
        }

        if (index >= instanceEffects.Count)
        {
            ActiveEffectHash.Remove(index);
            return;
        }

        GameObject effect = instanceEffects[index];
        if (effect == null)
        {
            ActiveEffectHash.Remove(index);
            return;
        }

        bool TurnedOff = false;
        ParticleTerminator terminator = effect.GetComponent<ParticleTerminator>();

        if (terminator)
        {
            terminator.isAutoDestruct = false;
            terminator.PlzDestroy();
            TurnedOff = true;
        }

        ParticleSystem particle = effect.GetComponent<ParticleSystem>();
        TrailRenderer trail = effect.GetComponent<TrailRenderer>();
        EffectPlayStop play = effect.GetComponent<EffectPlayStop>();
        LineEffect line = effect.GetComponent<LineEffect>();        

        if (particle)
        {
            particle.Stop();
            TurnedOff = true;
        }
        if (trail)
        {
            effect.SetActive(false);
            TurnedOff = true;
        }
        if (play)
        {
            play.Stop();
            TurnedOff = true;
        }
        if (line)
        {
            line.Stop();
            TurnedOff = true;
        }

        if (TurnedOff == false)
        {
            effect.SetActive(false);
        }

        ActiveEffectHash.Remove(index);
    }

    void UpdateActiveEffect()
    {
        if (ActiveEffectHash.Count > 0)
        {
            // Iterates a copy because EffectOff removes entries, and changing a Dictionary during
            // foreach throws InvalidOperationException.
            Dictionary<int, int> iteratorHash = new Dictionary<int, int>(ActiveEffectHash);
            foreach (KeyValuePair<int, int> pair in iteratorHash)
            {
                // For example, an effect turned on during state A stores A's hash; the first frame
                // StateName differs, the effect is turned off.
                if (PC.StateName.GetHashCode() != pair.Value)
                {
                    EffectOff(pair.Key);
                }
            }
        }
    }

    void PlaySound(AudioClip sound)
    {
        if (sound != null)
        {
            SoundManager.Instance().PlaySound(sound, transform.position, 1.0f, false);
        }
    }

    void PlayEffect(GameObject prefab)
    {
        // The prefab's position is added as an unrotated offset, while its rotation is composed
        // after this object's rotation.
        Instantiate(prefab, transform.position + prefab.transform.position, transform.rotation * prefab.transform.rotation);
    }

    void OnImpactTime(float times)
    {
        impactTime = Time.time + times;
    }

    /// <summary>
    /// Only the upper bound is checked, so slot must be zero or more.
    /// </summary>
    void OnSkill(int slot)
    {
        if (skillSounds != null && slot < skillSounds.Length)
        {
            AudioClip clip = skillSounds[slot];
            PlaySound(clip);
        }        
    }

    void OnTalk()
    {
        if (talkSounds != null && 0 < talkSounds.Length)
        {
            AudioClip clip = UtilFunctions.GetRandValue<AudioClip>(talkSounds);
            PlaySound(clip);
        }                
    }

    /// <summary>
    /// Plays at most one move sound per unscaled second, so slow motion does not change the rate;
    /// the timer advances even when there are no clips.
    /// </summary>
    void OnMove()
    {
        if (Time.unscaledTime > lastMoveSoundTime)
        {
            if (moveSounds != null && 0 < moveSounds.Length)
            {
                AudioClip clip = UtilFunctions.GetRandValue<AudioClip>(moveSounds);
                PlaySound(clip);
            }
            lastMoveSoundTime = Time.unscaledTime + 1.0f;
        }
    }

    /// <summary>
    /// Plays when the draw is at most 0.2, or at most 0.5 for a critical hit, so criticals sound
    /// more often.
    /// </summary>
    public void PlayAttackSound(bool bCritical)
    {
        float rand = UtilFunctions.GetRand();

        if (attackSounds != null && 0 < attackSounds.Length)
        {
            if (rand <= 0.2f ||
                (bCritical && rand <= 0.5f))
            {
                AudioClip clip = UtilFunctions.GetRandValue<AudioClip>(attackSounds);
                PlaySound(clip);
            }
        }
    }

    void OnHit(HitInfo info)
    {
        // Set before the early return, so every hit flashes even when no hit effect is spawned.
        hitTime = Time.time + 0.3f;

        if (info.bUseHitEffect == false)
            return;

        Vector3 hitPosition = transform.position + CenterOffset;
        GameObject centerObjectBone = UtilFunctions.FindChild(gameObject, "Bip001 Spine1", false);
        if (centerObjectBone != null)
        {
            hitPosition = centerObjectBone.transform.position;
        }

        if(info.bUseHitEffect && info.Attacker)
        {
            GameObject effect = info.ImpactEffect;
            EffectController attacker = info.Attacker.gameObject.GetComponent<EffectController>();

            if (effect && attacker)
            {
                // The direction runs from the hit point to the attacker's centre plus the effect
                // prefab's position. For example, hit at (0,1,0), attacker centre (0,1,5), prefab
                // at the origin gives (0,0,5), so the effect faces +Z.
                Vector3 endPosition = attacker.transform.position + attacker.CenterOffset + effect.transform.position - hitPosition;
                Instantiate(effect, hitPosition, Quaternion.LookRotation(endPosition));
            }
        }
    }


    /// <summary>
    /// A dead character plays deathSound instead of a hit sound; PlaySound skips a null clip.
    /// </summary>
    void OnHitSound(HitInfo info)
    {
        if (PC.IsDead == true)
        {
            PlaySound(deathSound);
        }
        else if (hitSounds != null && 0 < hitSounds.Length)
        {
            AudioClip clip = UtilFunctions.GetRandValue<AudioClip>(hitSounds);
            PlaySound(clip);
        }
    }

    void OnWinSound()
    {
        if (winSound != null)
            PlaySound(winSound);
    }
    
    /// <summary>
    /// Update calls this only while the warning object is inactive, so the HUD message appears once
    /// per warning period.
    /// </summary>
    void OnHealthWarningStart()
    {
        if (healthWarning)
        {
            UIBattleHUD UI = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
            if (UI)
            {
                UI.ShowWarningMessage(PC);
            }

            healthWarning.SetActive(true);
        }
    }

    void OnHealthWarningEnd()
    {
        if (healthWarning)
        {
            healthWarning.SetActive(false);
        }        
    }

    void OnStunStart()
    {
        if (characterStateEffect != null)
        {
            // Stun and groggy share the Groggy marker, so OnStunEnd and OnGroggyEnd each end the
            // same one.
            characterStateEffect.Create(EffectCharacterState.TYPE.Groggy, Height);
        }
    }

    void OnStunEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.Groggy);
        }

    }

    void OnLastHit()
    {
        Battle battle = UtilFunctions.GetBattleScript();
        if (battle != null)
        {
            // Fixed slow motion of 0.2 for 1.0 on the final hit.
            battle.SetSlomo(0.2f, 1.0f, false);
        }        
    }

    float deathTime = 0.0f;
    void OnPreDead()
    {
        // Update measures the dissolve from this time.
        deathTime = Time.time;

        if (deathEffect)
        {
            GameObject deathEffectClone = Instantiate(deathEffect, transform.position, deathEffect.transform.rotation) as GameObject;
            deathEffectClone.SendMessage("SetTarget", gameObject, SendMessageOptions.DontRequireReceiver);
            deathEffectClone.SendMessage("SetSize", PC.skinHeight / 2.0f, SendMessageOptions.DontRequireReceiver);

        }

        if (DeathShader)
        {
            foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshes)
            {
                // Assigning through .material changes each renderer's own instance, and Update
                // fades only materials whose shader now matches.
                meshRenderer.material.shader = DeathShader;
            }
        }
    }

    void OnDead()
    {
    }

    public void OnAggroDamage(GameObject target)
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.Create(EffectCharacterState.TYPE.Vengeance, Height);
        }

        // Each call schedules its own end, 1.5 s later.
        Invoke("OnAggroDamageEnd", 1.5f);
    }

    void OnAggroDamageEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.Vengeance);
        }

    }

    public void OnSkillAggro(GameObject target)
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.Create(EffectCharacterState.TYPE.Aggro, Height);
        }

        // Each call schedules its own end, 1.0 s later.
        Invoke("OnAggroEnd", 1.0f);
    }

    void OnAggroEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.Aggro);
        }
    }

    protected virtual void OnDefenseMode(float defense_length)
    {
        // The marker is created only when no end is pending; repeated calls reschedule the end.
        // For example, 3 s at t=0 and then 2 s at t=1 end the marker at t=3.
        if (IsInvoking("OnDefenseEnd") == false && characterStateEffect != null)
        {
            characterStateEffect.Create(EffectCharacterState.TYPE.Defense, Height);
        }

        CancelInvoke("OnDefenseEnd");
        Invoke("OnDefenseEnd", defense_length);
    }

    void OnDefenseEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.Defense);
        }
    }

    void OnPowerupMode(float powerup_length)
    {
        // Same extend-instead-of-stack timing as OnDefenseMode, for the AttackUp marker.
        if (IsInvoking("OnPowerupEnd") == false && characterStateEffect != null)
        {
            characterStateEffect.Create(EffectCharacterState.TYPE.AttackUp, Height);
        }

        CancelInvoke("OnPowerupEnd");
        Invoke("OnPowerupEnd", powerup_length);
    }

    void OnPowerupEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.AttackUp);
        }
    }

    public void OnGroggy(float GroggyLength)
    {
        // Shown only when PC.CanBeGroggy is set; the marker stays until OnGroggyEnd or OnStunEnd
        // ends it.
        if (PC.CanBeGroggy == true && characterStateEffect != null)
        {
            characterStateEffect.Create(EffectCharacterState.TYPE.Groggy, Height);
        }
    }

    public void OnGroggyEnd()
    {
        if (characterStateEffect != null)
        {
            characterStateEffect.End(EffectCharacterState.TYPE.Groggy);
        }
    }

    /// <summary>
    /// Toggles shadow components and every collected renderer; attached effects are left as they
    /// are.
    /// </summary>
    public void ShowMesh(bool bShow)
    {
        CharacterShadow[] shadows = GetComponentsInChildren<CharacterShadow>();
        foreach (CharacterShadow shadow in shadows)
        {
            shadow.enabled = bShow;
        }

        foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshes)
        {
            meshRenderer.enabled = bShow;
        }

        foreach (MeshRenderer meshRenderer in meshes)
        {
            meshRenderer.enabled = bShow;
        }
    }

    void OnFace(int n)
    {
    }
}
