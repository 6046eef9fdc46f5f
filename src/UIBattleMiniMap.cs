/*
 * Plays a minimap cursor animation after a 1.5-second delay and a fade-in, tracing the cursor's
 * path with a LineRenderer. The cursor runs for (loadedLevel + 1) seconds of clip time, so higher
 * levels reveal more of the path. Clip time is kept in cursorMoveTimeStorage, so re-enabling
 * resumes from where it stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBattleMiniMap : MonoBehaviour
{
	private const float delayLength = 1.5f;
	public GameObject lineObject;
	public GameObject cursorObject;
	public AnimationClip cursorMoveClip;
	Vector3 prevCursorPosition;
	LineRenderer line = null;
	int lineVertexCount = 0;
	AnimationState aniState = null;
	float delayTime;
	float cursorMoveTimeStorage = 0.0f;
	int prevLevel = 0;
	List<Vector3> linePositions = new List<Vector3>();
	bool bFading = false;
	NGUIColorController fadein;

	void Reset()
	{
		cursorMoveTimeStorage	= 0.0f;
		line.SetVertexCount(0);
		lineVertexCount	= 0;
		linePositions.Clear();
	}

	void OnEnable()
	{
		lineObject.SetActive(false);

		// A lower level index than last time restarts the path and cursor from the beginning.
		if(prevLevel > Application.loadedLevel)
		{
			Reset();
		}

		cursorObject.animation.Stop();
		aniState = cursorObject.animation.PlayQueued("UI_Battle_MiniMap_GoblinForest_Cursor_move");
		// Stays paused at the stored time until FixedUpdate sets the speed to 1 after the delay
		// and fade.
		aniState.speed = 0.0f;
		aniState.time = cursorMoveTimeStorage;
		delayTime = Time.time + delayLength;

		bFading	= false;
		prevLevel = Application.loadedLevel;
	}

	// Use this for initialization
	void Start ()
	{
		line	= lineObject.GetComponent<LineRenderer>();
		fadein	= GetComponent<NGUIColorController>();
	}
	
	void FixedUpdate ()
	{
		if(delayTime > Time.time){ return; }

		if(!bFading)
		{
			fadein.Play(NGUIColorController.STATE.FADE_IN, 0.33f);
			bFading	= true;
		}
		else
		{
			if(bFading && !fadein.IsPlaying())
			{
				if(!lineObject.activeSelf)
				{
					lineObject.SetActive(true);
				}

				int level = Application.loadedLevel;
				float playMotionTime = ((float)(level + 1)) * 1.0f;  // sec

				if (aniState != null && aniState.time < playMotionTime)
				{
					cursorMoveTimeStorage = aniState.time;
					Vector3 position = cursorObject.transform.localPosition;
					position.z = lineObject.transform.localPosition.z;

					Vector3 moveVector	= position - prevCursorPosition;
					float mag			= moveVector.magnitude;

					aniState.speed	= 1.0f;

					// A vertex is added only after the cursor moves more than 20 units from the
					// last one, which keeps the line sparse.
					if(mag > 20.0f)
					{
						prevCursorPosition	= position;
						line.SetVertexCount(++lineVertexCount);
						linePositions.Add(prevCursorPosition);
						line.SetPosition(lineVertexCount - 1, prevCursorPosition);

					}
					// uv calculation.
					float linesLength	= 0.0f;
					// Sums the polyline length so the texture tiles once per 32 units; a 96-unit
					// line gives a scale of 3.
					for(int i=0; i<linePositions.Count-1; ++i)
					{
						linesLength	+= (linePositions[i] - linePositions[i+1]).magnitude;
					}
					// linemater is 32 pixel.
					line.material.SetTextureScale("_MainTex", new Vector2(linesLength/32.0f,1.0f));
				}
				else if (aniState != null)
				{
					aniState.speed = 0.0f;
				}
			}
		}

	}
}
