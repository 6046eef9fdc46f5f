using UnityEngine;

/// <summary>
/// 스킬 에니메이션에 사운드를 입히기 위한 스크립트
/// </summary>
public class CHSoundPlay : MonoBehaviour {

	//-----------------------------------------------------------------------------------------------------
	//
	// members

	/// <summary>
	/// 재생할 사운드 클립들
	/// </summary>
	public AudioClip[] sounds;
	
	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------
	
	//-----------------------------------------------------------------------------------------------------
	//
	// methods

	// 사운드 재생
	private void OnPlaySound(int clip_idx) {
		// 인덱스가 뭔가 이상하면 바로 돌아감
		if (sounds == null || sounds.Length <= clip_idx) {
			return;
		}

		// The index comes from the animation event; a null array or an index at or past the end
		// has already returned above.
		SoundManager.Instance().PlaySound(sounds[clip_idx], Vector3.zero, 1f, true);
	}

	//
	// methods
	//
	//-----------------------------------------------------------------------------------------------------
}
