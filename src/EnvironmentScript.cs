/*
 * Pushes scene lighting values into the shader properties of character materials. Two
 * EnvironmentSettings blocks, one for lit and one for shadowed shading, are turned into
 * intensity-scaled colors. Those colors are written, with the light map texture and size, onto
 * every material of the skinned and plain mesh renderers under the objects returned for the
 * "Player" and "Monster" lookups. Start applies them once, so objects created later need
 * SetEnvironmentToGameObject called on them directly; Update only advances LightMapOffset while
 * advanced mode is on.
 */
using System;
using UnityEngine;
using LitJson;

[Serializable]
public class EnvironmentSettings
{
	public Color    SpecularColor;
	[Range(0f, 10f)]
	public float	SpecularIntensity;

	public Color    RimColor;
	[Range(0f, 10f)]
	public float	RimIntensity;

	public Color    AmbientColor;
	[Range(0f, 10f)]
	public float	AmbientIntensity = 1f;
}

public class EnvironmentScript : MonoBehaviour 
{
	public Texture2D	LightMapTexture;
	public Vector2	    LightMapSize;
	public bool         UseLightMapAdvancedMode;

    public EnvironmentSettings  LightSettings = new EnvironmentSettings();
	public EnvironmentSettings  ShadowSettings = new EnvironmentSettings();

    /// <summary>
    /// Scaled per axis by LightMapTiling in Update; e.g. speed (0.1, 0) with tiling (2, 1) moves
    /// the offset 0.2 per second along x.
    /// </summary>
    public Vector2  LightMapOffsetSpeed = Vector2.zero;
    public Vector2  LightMapOffset { get; set; }
    public Vector2  LightMapTiling = Vector2.one;

    private string  ID_SpecularColor = "_SpecColor";
	private string  ID_RimColor = "_RimColor";
	private string  ID_AmbientColor = "_AmbientColor";
	private string  ID_ShadowAmbientColor = "_ShadowAmbient";
	private string  ID_ShadowSpecularColor = "_ShadowSpec";
	private string  ID_ShadowRimColor = "_ShadowRim";
	private string  ID_LightMap = "_LightMapTex";
	private string  ID_LightMapSize = "_LightMapSize";
	
	public void SetEnvironmentToGameObject(GameObject obj)
	{
		if (obj == null) return;

		SkinnedMeshRenderer[] tSkinnedMeshs = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer tSkinnedMesh in tSkinnedMeshs)
		{
			SetEnvironmentToMaterial(tSkinnedMesh.materials);
		}

		MeshRenderer[] tMeshs = obj.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer tMesh in tMeshs)
		{
			SetEnvironmentToMaterial(tMesh.materials);
		}
	}

    public void SetEnvironmentToMaterial(Material[] materials)
	{
		foreach (Material material in materials)
		{
			// Unity's Color times float scales all four channels, alpha included: (0.5, 0.5, 0.5,
			// 1) at intensity 2 becomes (1, 1, 1, 2).
			material.SetColor(ID_AmbientColor, LightSettings.AmbientColor * LightSettings.AmbientIntensity);
			material.SetColor(ID_SpecularColor, LightSettings.SpecularColor * LightSettings.SpecularIntensity);
			material.SetColor(ID_RimColor, LightSettings.RimColor * LightSettings.RimIntensity);
			
			material.SetColor(ID_ShadowAmbientColor, ShadowSettings.AmbientColor * ShadowSettings.AmbientIntensity);
			material.SetColor(ID_ShadowSpecularColor, ShadowSettings.SpecularColor * ShadowSettings.SpecularIntensity);
			material.SetColor(ID_ShadowRimColor, ShadowSettings.RimColor * ShadowSettings.RimIntensity);
			material.SetTexture(ID_LightMap, LightMapTexture);
			// Only x and y carry the light map size; z and w are fixed at 1.
			material.SetVector(ID_LightMapSize, new Vector4(LightMapSize.x, LightMapSize.y, 1, 1));
		}
	}
	
	public void ApplyAllObjects()
	{
		GameObject[] tPlayers = UtilFunctions.GetPlayers("Player");
		foreach (GameObject tPlayer in tPlayers)
		{
			if (tPlayer == null) continue;
			SetEnvironmentToGameObject(tPlayer);
		}
		
		GameObject[] tMonsters = UtilFunctions.GetPlayers("Monster");
		foreach (GameObject tMonster in tMonsters)
		{
			if (tMonster == null) continue;
			SetEnvironmentToGameObject(tMonster);
		}
	}

	void Start () 
	{
		ApplyAllObjects();

        // The offset is reset after the materials are applied, so Update accumulates from zero.
        LightMapOffset = Vector2.zero;
    }
	
	void Update () 
	{
        if (UseLightMapAdvancedMode)
        {
            LightMapOffset += new Vector2(LightMapOffsetSpeed.x * LightMapTiling.x, LightMapOffsetSpeed.y * LightMapTiling.y) * Time.deltaTime;
        }
    }
}
