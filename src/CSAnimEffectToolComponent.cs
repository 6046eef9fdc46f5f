/*
 * Binds keyboard keys to animation names in an inspector-editable list and polls them in a
 * coroutine, playing the held key's animation on this object's PlayerController animator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CSAnimEffectToolComponent : MonoBehaviour {

    [System.Serializable]
    public class SAnimEffectInfo
    {
        public string animName;
        public KeyCode keyBindings;
    };


    [SerializeField]
    List<SAnimEffectInfo> animEffectLists = new List<SAnimEffectInfo>();

    public List<CSAnimEffectToolComponent.SAnimEffectInfo> ANIM_EFFECTS{get {return animEffectLists;}}
	
	// Use this for initialization
	void Start () {
        
	}

    // 이 함수 호출 시, SAnimEffectInfo 에서 선택한 키로 인해 선택된 Animation을 실행 합니다.
    // 또한, 이전에 실행 중 이던 이펙트는 취소합니다.
    private IEnumerator KeyCheckerProcess()
    {
        while (true)
        {            
            SAnimEffectInfo selectedInfo = null;

            // List order sets priority: if several bound keys are held, the earliest entry wins
            // and the rest are ignored this frame.
            foreach (SAnimEffectInfo info in animEffectLists)
            {
                bool keyPressed = Input.GetKey(info.keyBindings);
                if (keyPressed == true) {

                    selectedInfo = info;                    
                    break;
                }
            }

            // 키가 눌러졌으면...
            if (selectedInfo != null)
            {                
                // Asks any component on this object to drop its preview effect before the new
                // animation plays; no error is raised if nothing handles it.
                SendMessage("ClearPreviewEffect", SendMessageOptions.DontRequireReceiver);

                PlayerController PC = GetComponent<PlayerController>();
                if (PC != null && PC.ANIMATOR != null)
                {
                    PC.ANIMATOR.Play(selectedInfo.animName);                    
                }

                // 키를 떼어 낼 때까지 기다려 줬다가 다시 실행합니다.  
                while (true)
                {
                    bool keyPressed = Input.GetKey(selectedInfo.keyBindings);
                    if (keyPressed == false)
                        break;

                    yield return null;
                }
            }

            // Yields one frame per polling pass so the endless loop never blocks the main thread.
            yield return null;
        }
    }


}
