using UnityEngine;

public class BattleStageNameScript : MonoBehaviour {
	
	protected TextMesh mainscript;
	protected TextMesh subscript;
	
	// Use this for initialization
	void Start () {
		// Both references set means this already ran, so the setup is skipped.
		if(mainscript != null && subscript != null)
			return;
		
		Initialize();
		
		Battle battle_script = UtilFunctions.GetBattleScript();
		if( battle_script )
		{
			EnterBattleInfo einfo = UtilFunctions.GetBattleInfo();
			// The label is shown only when Battle.Zone is below 2. activeSelf is checked next so
			// that a hidden label does no more work.
			gameObject.SetActive(Battle.Zone < 2);
			if( einfo != null && gameObject.activeSelf == true)
			{
				if( mainscript )
				{
					// Every world but PVP writes the main act text; in PVP, which has no act, the main
					// renderer is turned off and only the sub label shows the stage name.
					if( einfo.world != WORLD_TYPE.PVP )
                    {
						mainscript.text = Localization.Get( string.Format( "Text_StageName_Act_{0}", einfo.Act ) );
                    }
					else
					{
						if( renderer )
						{
							renderer.enabled = false;
						}
					}
				}
				
				GameObject go_sub = UtilFunctions.GetChildObjectByName(gameObject, "BattleStageName_Sub");
				if( go_sub && subscript )
				{
					string stage_name = GameDataTable.Instance().GetStageName( einfo.world, einfo.Act, einfo.Stage, einfo.difficult );
					subscript.text = Localization.Get( stage_name );
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Caches this object's TextMesh as the main label and the one on the "BattleStageName_Sub"
	/// child as the sub label.
	/// </summary>
	private void Initialize()
	{
		mainscript = GetComponent<TextMesh>();
		
		GameObject go = UtilFunctions.GetChildObjectByName(gameObject, "BattleStageName_Sub");
		if( go )
		{
			subscript = go.GetComponent<TextMesh>();
		}
	}
	
	private void SetMainScript( string text )
	{
		if( mainscript == null )
		{
			Initialize();
		}
		
		if( mainscript != null )
		{
			mainscript.text = text;
		}
	}
	
	private void SetSubScript(string sub_script)
	{
		if( subscript == null )
		{
			Initialize();
		}
		
		if( subscript != null )
		{
			subscript.text = sub_script;
		}
	}
}
