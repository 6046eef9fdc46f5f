/*
 * Shows a speech balloon that fades in, stays, fades out and then destroys itself, following an
 * optional target and facing the main camera. SetBallonType or SetColor can be called before Start
 * to choose the chat box material and size. Start then sets the text and chat box alpha to zero.
 * Update sets alpha from lapsedTime, which grows by deltaTime times speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TalkBallonScript : MonoBehaviour
{
	/// <summary>
	/// Default local scale, used by Start only when SetBallonType has not already sized the
	/// balloon.
	/// </summary>
	private const float scale = 2.0f;
	
	public GameObject target;
	
	public GameObject chatBox;
	
	private float lapsedTime = 0.0f;
	
	public float durationTime = 1.8f;
	
	public List<Material> materials = new List<Material>();
	
	public float speed = 1.0f;
	
	private Vector3 initialScale = Vector3.zero;
	
	/// <summary>
	/// Set once a material or colour has been chosen, so Start does not replace the chat box
	/// material with materials[0].
	/// </summary>
	private bool ballonMaterialSet = false;
	
	public void SetAnimationType(int idx)
	{
	}
	
	public void SetOffset(float x, float y)
	{
	}
	
	public void SetBallonType(int idx)
	{
		
		switch ( idx )
		{
		case 0 :
			// Type 1 needs materials to hold at least two entries; other idx values change
			// nothing.
			chatBox.GetComponent<MeshRenderer>().material = materials[0];
			ballonMaterialSet = true;
			SetSize(0.1f, 0.1f);
			break;
		case 1 :
			chatBox.GetComponent<MeshRenderer>().material = materials[1];
			ballonMaterialSet = true;
			SetSize(0.07f, 0.1f);
			break;
		}
	}
	
	public void SetColor(Color col)
	{
		chatBox.GetComponent<MeshRenderer>().material.SetColor("_Color", col);
		ballonMaterialSet = true;
	}
	
	public void SetText(string text)
	{
		Component[] texts = base.gameObject.GetComponentsInChildren(typeof(TextMesh));
		foreach(TextMesh eachList in texts)
		{
			eachList.text = text;
		}
	}
	
	private void SetSize(float width, float height)
	{
		initialScale = new Vector3(width, height, 1.0f);
		base.transform.localScale = initialScale;
	}
	
	public void SetCrash( float distance )
	{

	}
	
	// Use this for initialization
	void Start ()
	{
		if(initialScale == Vector3.zero)
		{
			base.transform.localScale = new Vector3(scale, scale, 1.0f);
			initialScale = new Vector3(scale, scale, 1.0f);
		}

		Component[] texts = base.gameObject.GetComponentsInChildren(typeof(TextMesh));
		foreach(Component eachList in texts)
		{
			MeshRenderer textMeshs = eachList.GetComponent<MeshRenderer>();
			for(int i = 0; i<textMeshs.materials.Length; i++)
			{
				if(textMeshs.materials[i] != null)
				{
					textMeshs.materials[i] = new Material(textMeshs.materials[i]);
					textMeshs.materials[i].color = new Color (textMeshs.materials[i].color.r, textMeshs.materials[i].color.g, textMeshs.materials[i].color.b, 0.0f);
				}
			}
		}

		for(int i = 0; i<materials.Count; i++)
		{
			if(materials[i] != null)
			{
				// Replaces each non-null entry with its own copy, so later picks from the list use
				// per-instance materials.
				materials[i] = new Material(materials[i]);
			}
		}	

		// Unless a balloon type or colour was already chosen, the chat box starts with
		// materials[0], so the list needs at least one entry. It starts at zero alpha.
		if(!ballonMaterialSet)
		{
			chatBox.GetComponent<MeshRenderer>().material = materials[0];
		}
		chatBox.GetComponent<MeshRenderer>().material.color = new Color (chatBox.GetComponent<MeshRenderer>().material.color.r, chatBox.GetComponent<MeshRenderer>().material.color.g, chatBox.GetComponent<MeshRenderer>().material.color.b, 0.0f);
	
	}

	// Update is called once per frame
	void Update ()
	{
		if(target)
		{
			// Sits skinHeight above the target, which must carry a PlayerController.
			transform.position = target.transform.position + new Vector3(0, target.GetComponent<PlayerController>().skinHeight, 0.0f);

			Vector3 direction = (Camera.main.camera.transform.position - transform.position).normalized;
			transform.rotation = Quaternion.LookRotation(direction);
		}

		// Overrides the look-at rotation above, so the balloon matches the camera's rotation every
		// frame.
		transform.rotation = Camera.main.transform.rotation;

		// With the default durationTime of 1.8, fade-in runs while lapsedTime is at most 1.
		// Fade-out follows at once because 0.8 has already passed: at 1.4 alpha is 1 - (1.4 - 0.8)
		// = 0.4, reaching 0 at 1.8. The steady branch runs only when durationTime exceeds 2.
		if(lapsedTime <= 1.0f)
		{
			Color matColChat = chatBox.GetComponent<MeshRenderer>().material.color;

			matColChat.a		= Mathf.Clamp01(lapsedTime/1.0f);

			chatBox.GetComponent<MeshRenderer>().material.color	= matColChat;

			//text color
			Component[] texts = base.gameObject.GetComponentsInChildren(typeof(TextMesh));
			foreach( Component eachList in texts )
			{
				foreach( Material eachMat in eachList.GetComponent<MeshRenderer>().materials )
				{
					Color matCol	= eachMat.color;
					matCol.a		= Mathf.Clamp01(lapsedTime/1.0f);
					eachMat.color	= matCol;
				}
			}
		}
		else if(lapsedTime >= durationTime - 1.0f)
		{
			float time = 1.0f - ((lapsedTime) - (durationTime - 1.0f));
			Color matColChat = chatBox.GetComponent<MeshRenderer>().material.color;

			matColChat.a		= Mathf.Clamp01(time/1.0f);

			chatBox.GetComponent<MeshRenderer>().material.color	= matColChat;

			//text color
			Component[] texts = base.gameObject.GetComponentsInChildren(typeof(TextMesh));
			foreach( Component eachList in texts )
			{
				foreach( Material eachMat in eachList.GetComponent<MeshRenderer>().materials )
				{
					Color matCol	= eachMat.color;
					matCol.a		= Mathf.Clamp01(time/1.0f);
					eachMat.color	= matCol;
				}
			}
		}
		else
		{
			Color matColChat = chatBox.GetComponent<MeshRenderer>().material.color;

			matColChat.a		= 1.0f;

			chatBox.GetComponent<MeshRenderer>().material.color	= matColChat;

			//text color
			Component[] texts = base.gameObject.GetComponentsInChildren(typeof(TextMesh));
			foreach( Component eachList in texts )
			{
				foreach( Material eachMat in eachList.GetComponent<MeshRenderer>().materials )
				{
					Color matCol	= eachMat.color;
					matCol.a		= 1.0f;
					eachMat.color	= matCol;
				}
			}

		}

		// Checked before the increment, so the object is destroyed on the frame after lapsedTime
		// exceeds durationTime.
		if(durationTime < lapsedTime)
		{
			Destroy(base.gameObject);
		}
		
		lapsedTime += Time.deltaTime * speed;
		
	}
}
