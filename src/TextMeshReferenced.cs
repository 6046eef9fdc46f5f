/*
 * Copies the text of another TextMesh onto the TextMesh on this GameObject every frame. It writes
 * only when the two texts differ.
 */
using UnityEngine;

public class TextMeshReferenced : MonoBehaviour {

    public TextMesh ReferenceTarget;

    protected TextMesh MyTextMesh;

    private void Awake()
    {
        MyTextMesh = GetComponent<TextMesh>();
    }

    private void Update()
    {
        // Nothing is copied while either the reference or the local TextMesh is missing.
        if (ReferenceTarget)
        {
            if (MyTextMesh)
            {
                if (MyTextMesh.text != ReferenceTarget.text)
                {
                    MyTextMesh.text = ReferenceTarget.text;
                }
            }
        }
    }
}
