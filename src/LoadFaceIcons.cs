/*
 * Gives callers one access point for face and icon textures. Both getters look the key up through
 * AssetBundleManager's GetIcon. The request methods and ClearAll have empty bodies, and
 * IsCompleteLoadings always returns true, so callers never wait for loading here.
 */
using UnityEngine;

public class LoadFaceIcons : MonoBehaviour 
{
	
	
	//========================================
	//  얼굴 이미지 요청
	//========================================
	public void RequestHeroFace( string face_path)
	{
	}
	//========================================
	//  아이콘 이미지 요청
	//========================================
	public void RequestIcon( string  icon_path)
	{
	}
	
	//========================================
	//  	얼굴 이미지 리턴
	//========================================
	public Texture GetFace( string key )
	{
		return AssetBundleManager.Instance().GetIcon( key );
	}
	//========================================
	//  	아이콘 이미지 리턴
	//========================================
	public Texture GetIcon( string key)
	{
		return AssetBundleManager.Instance().GetIcon( key );
	}

	public void ClearAll()
	{
	}
	
	public bool IsCompleteLoadings
	{
		get
		{
			return true;
		}
	}
}
