using UnityEngine;

public class CSUI_RepositionLabels : MonoBehaviour
{
	public enum Direction
	{
		Direction_Hor,
		Direction_Ver
	}

	public UILabel[] labels;
	public Direction dir = Direction.Direction_Hor;
	public float padding = 10;

	// Use this for initialization
	void Start()
	{
		RepositionNow();
	}

	public void RepositionNow()
	{
		for (int i = 1; i < labels.Length; ++i)
		{
			Vector3 v = labels[i - 1].transform.localPosition;
			if (dir == Direction.Direction_Hor)
			{
				v.x += labels[i - 1].width + padding;
			}
			else
			{
				// Vertical layout steps by label height, and stacks upward because
				// y grows.
				v.y += labels[i - 1].height + padding;
			}

			labels[i].transform.localPosition = v;
		}
	}
}
