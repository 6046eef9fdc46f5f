/*
 * Every frame, copies ReferenceTexture's mainTexture onto this object's UITexture when the two
 * differ.
 */
using UnityEngine;

public class UITextureReferenced : MonoBehaviour {

    public UITexture ReferenceTexture;

    protected UITexture MyTexture;

    void Awake()
    {
        MyTexture = GetComponent<UITexture>();
    }

    void Update()
    {
        // Does nothing unless both textures are present.
        if (ReferenceTexture)
        {
            if (MyTexture)
            {
                if (MyTexture.mainTexture != ReferenceTexture.mainTexture)
                {
                    MyTexture.mainTexture = ReferenceTexture.mainTexture;
                }
            }
        }
    }
}
