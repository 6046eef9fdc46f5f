/*
 * Copies selected properties of a source UILabel onto this object's UILabel. OnEnable looks up
 * both labels and copies once, and Update repeats the copy each frame when isAlwaysUpdate is set.
 * Start copies trueTypeFont once, whatever the flags say.
 */
using UnityEngine;

public class NGUI_Clone_Label : MonoBehaviour{

	public GameObject source;
	
	UILabel sourceLabel;
	UILabel cloneLabel;

	public bool isAlwaysUpdate = false;//label을 이용한 clock label이나 appendorder label 등에 사용하기 좋은 변수다

	public bool isCloneColor = false;
	public bool isCloneFont = false;
	public bool isCloneText = true;
	public bool isClonePosition = false;
	public bool isCloneScale = false;
	public bool isClonePivot = false;

	/// <summary>
	/// Returns without copying when either label is missing, for example when source or this object
	/// has no UILabel.
	/// </summary>
	void Copy() {
		if(sourceLabel == null || cloneLabel == null) return;

		// Pivot and rawPivot are copied together.
		if(isClonePivot) {
			cloneLabel.pivot = sourceLabel.pivot;
			cloneLabel.rawPivot = sourceLabel.rawPivot;
		}

		if(isClonePosition) {
			cloneLabel.transform.position = sourceLabel.transform.position;
		}

		if(isCloneScale) {
			cloneLabel.transform.localScale = sourceLabel.transform.localScale;
		}

		if(isCloneText) {
			cloneLabel.text = sourceLabel.text;

            print(sourceLabel.text);
            print(cloneLabel.text);
		}
		if(isCloneFont) {
			cloneLabel.fontStyle = sourceLabel.fontStyle;

			//이상하지만 rawSize를 바꿨더니 적용이 안되었다. rawSize는 적용을 안시키지만 참조에는 쓸수있다.
			cloneLabel.fontSize = sourceLabel.fontSize;
		}

		if(isCloneColor) {
			cloneLabel.color = sourceLabel.color;
			// finalAlpha and then alpha are copied after the colour.
			cloneLabel.finalAlpha = sourceLabel.finalAlpha;
			cloneLabel.alpha = sourceLabel.alpha;
			cloneLabel.gradientTop = sourceLabel.gradientTop;
			cloneLabel.gradientBottom = sourceLabel.gradientBottom;
			cloneLabel.applyGradient = sourceLabel.applyGradient;
		}

	}
	
	void OnEnable() {
		// The labels are looked up again on every enable, so a changed source takes effect after
		// re-enabling. source must be assigned.
		sourceLabel = source.GetComponent<UILabel>();
		cloneLabel = gameObject.GetComponent<UILabel>();

		Copy();
	}

    void Start()
    {
        // Runs once, after the first OnEnable, and ignores the isClone flags.
        cloneLabel.trueTypeFont = sourceLabel.trueTypeFont;
    }

    void Update()
    {
		if(isAlwaysUpdate) Copy();

    }
}
