/*
 * Keeps this object's UILabel text equal to ReferenceLabel's, checking every frame and writing
 * only when they differ.
 */
using UnityEngine;

public class UILabelReferenced : MonoBehaviour {
    public UILabel ReferenceLabel;

    protected UILabel MyLabel;

	void Awake()
    {
        // The label is read once; if it is missing, Update never copies.
        MyLabel = GetComponent<UILabel>();
    }

	void Update () {

        if (ReferenceLabel)
        {
            if (MyLabel)
            {
                if (MyLabel.text != ReferenceLabel.text)
                {
                    MyLabel.text = ReferenceLabel.text;
                }
            }
        }
	}
}
