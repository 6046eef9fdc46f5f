/*
 * Holds lit and shadowed color settings plus a light-map texture, and writes them into shader
 * properties of materials. SetEnvironmentToGameObject walks every skinned and plain mesh renderer
 * under an object, inactive ones included, and edits their shared materials, so all objects
 * sharing those materials change too. Setup applies this to every active GameObject found, and
 * because children are visited both directly and through their parents, a material can be written
 * more than once. Update advances LightMapOffset only when advanced mode is on.
 */
using LitJson;
using System;
using UnityEngine;

[Serializable]
public class EnvironmentScriptForEditor : MonoBehaviour
{
    /// <summary>
    /// These are shader property names; a material whose shader lacks one does not take that value.
    /// </summary>
    private string ID_SpecularColor = "_SpecColor";
    private string ID_RimColor = "_RimColor";
    private string ID_AmbientColor = "_AmbientColor";
    private string ID_ShadowAmbientColor = "_ShadowAmbient";
    private string ID_ShadowSpecularColor = "_ShadowSpec";
    private string ID_ShadowRimColor = "_ShadowRim";
    private string ID_LightMap = "_LightMapTex";
    private string ID_LightMapSize = "_LightMapSize";
    public EnvironmentSettings LightSettings = new EnvironmentSettings();
    public Texture2D LightMapTexture;
    public Vector2 LightMapSize;
    public Vector2 LightMapOffsetSpeed = Vector2.zero;
    public Vector2 LightMapTiling = Vector2.one;
    public bool UseLightMapAdvancedMode;
    public EnvironmentSettings ShadowSettings = new EnvironmentSettings();
    public Vector2 LightMapOffset
    {
        get;
        set;
    }

    public void SetEnvironmentToGameObject(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        SkinnedMeshRenderer[] allSkinnedMeshRenderer = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        foreach (SkinnedMeshRenderer smr in allSkinnedMeshRenderer)
        {
            SetEnvironmentToMaterial(smr.sharedMaterials);
        }

        MeshRenderer[] allmeshRenderer = obj.GetComponentsInChildren<MeshRenderer>(true);

        foreach (MeshRenderer smr in allmeshRenderer)
        {
            SetEnvironmentToMaterial(smr.sharedMaterials);
        }
    }

    public void SetEnvironmentToMaterial(Material[] materials)
    {
        foreach (Material m in materials)
        {
            // Each color is multiplied by its intensity across all four channels, so (0.5, 0.5,
            // 0.5, 1) times 2 gives (1, 1, 1, 2) and the alpha is scaled as well.
            m.SetColor(ID_AmbientColor, LightSettings.AmbientColor * LightSettings.AmbientIntensity);
            m.SetColor(ID_SpecularColor, LightSettings.SpecularColor * LightSettings.SpecularIntensity);
            m.SetColor(ID_RimColor, LightSettings.RimColor  * LightSettings.RimIntensity);
            m.SetColor(ID_ShadowAmbientColor, ShadowSettings.AmbientColor * ShadowSettings.AmbientIntensity);
            m.SetColor(ID_ShadowSpecularColor, ShadowSettings.SpecularColor * ShadowSettings.SpecularIntensity);
            m.SetColor(ID_ShadowRimColor, ShadowSettings.RimColor * ShadowSettings.RimIntensity);
            m.SetTexture(ID_LightMap, LightMapTexture);
            // Only x and y come from LightMapSize; z and w are fixed at 1.
            m.SetVector(ID_LightMapSize, new Vector4(LightMapSize.x, LightMapSize.y, 1.0f, 1.0f));
        }

    }
    /// <summary>
    /// Unity does not call a method named Setup by itself, so it runs only when invoked.
    /// </summary>
    void Setup()
    {
        GameObject[] allObjs = FindObjectsOfType<GameObject>();

        foreach (GameObject g in allObjs)
        {
            SetEnvironmentToGameObject(g);
        }
    }

    void Start()
    {
        // The offset starts at zero on each play rather than keeping a serialized value.
        LightMapOffset = Vector2.zero;
    }

    /// <summary>
    /// Adds a CharacterShadow with intensity 0.75 to the first skinned mesh found under each
    /// object. Because a parent and its child can lead to the same renderer, the null check keeps
    /// the component from being added twice.
    /// </summary>
    void DrawShadowToAllSkinnedMesh()
    {
        GameObject[] allobjs = FindObjectsOfType<GameObject>();

        foreach (GameObject g in allobjs)
        {
            SkinnedMeshRenderer smm = g.GetComponentInChildren<SkinnedMeshRenderer>();

            if (smm != null && smm.gameObject.GetComponent<CharacterShadow>() == null)
            {
                CharacterShadow s = smm.gameObject.AddComponent<CharacterShadow>();
                s.intensity = 0.75f;
            }
        }
    }

	void Update () 
    {
        if (UseLightMapAdvancedMode)
        {
            // For example, speed (0.1, 0), tiling (2, 1) and a 0.5 s frame add (0.1, 0) to the
            // offset; it grows without any wrap.
            LightMapOffset += new Vector2(LightMapOffsetSpeed.x * LightMapTiling.x, LightMapOffsetSpeed.y * LightMapTiling.y) * Time.deltaTime;
        }
	}
}
