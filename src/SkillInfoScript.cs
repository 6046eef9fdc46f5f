/*
 * Fills a skill info panel with the skill's name and its description for the given level, resets
 * its position, and loads the icon from the "Skill/" folder through AssetBundleManager.
 */
using System.Collections;
using UnityEngine;

public class SkillInfoScript : BaseInfoScript
{
	public UITexture Icon;
	public UILabel Name;
	public UILabel Description;

	public void Open( GameDataTable.CSkillDesc skillDesc, int Level )
	{
		gameObject.SetActive( true );

		if( Name ) {
			Name.text = skillDesc.GetSkillName();
		}
		if( Description ) {
			Description.text = skillDesc.GetSkillDesc(Level, true);
		}

		ResetPosition();

		if( Icon ) {
			Icon.gameObject.SetActive( false );
			// The coroutine runs up to its yield inside StartCoroutine, so the icon is shown and
			// set before Open returns.
			StartCoroutine( SetIcon( skillDesc.IconPath ) );
		}
	}

	IEnumerator SetIcon( string path )
	{
		Icon.gameObject.SetActive(true);
		Icon.mainTexture = AssetBundleManager.Instance().GetIcon("Skill/" + path);
		yield return null;
	}
}
