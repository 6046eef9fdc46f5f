/*
 * Places or orients its own object by a chosen mode. Start applies one-off placements: a fixed y,
 * a shift toward the main camera, random jitter of position, rotation or scale, or a fixed
 * rotation or position. Update copies the target's position each frame, then applies follow modes
 * that set y from an EffectController centre or PlayerController skinHeight, or add an offset.
 * Awake sets the target to this object, and SetTarget can replace it.
 */
using UnityEngine;

public class TransformScript : MonoBehaviour
{
	public enum Type
	{
        None                    = 0,
		Absolute_Y              = 1,
		CameraDirection         = 2,
		Jitter_Position         = 3,
		Jitter_Rotation         = 4,
		Jitter_Scale            = 5,
		Jitter_ScaleXYZ         = 6,
		Relative_CenterYInPC    = 7,
		Relative_TopYInPC       = 8,
		Relative_CenterObjectInPC = 9,
        Absolute_Rot            = 10,
        Absolute_Pos            = 11
	};

	public float offset = 0.0f;
	public Type transformType;

	/// <summary>
	/// Object followed in Update. It starts as this object, which makes the follow copy a no-op
	/// until SetTarget replaces it.
	/// </summary>
	private GameObject target = null;

	public Vector4 paramFloat4 = Vector4.zero;

	void Awake()
	{
		target = gameObject;
	}

	/// <summary>
	/// One-off placements; modes not listed here, such as None and the Relative_ ones, change
	/// nothing at start.
	/// </summary>
	void Start()
	{
		switch(transformType)
		{
		case Type.CameraDirection:
		{
			if(Camera.main != null)
			{
				// Moves offset units along the unit vector toward the main camera, so offset 0.5
				// brings the object half a unit closer; skipped when there is no main camera.
				transform.position += Vector3.Normalize(Camera.main.transform.position - transform.position)*offset;
			}
			break;
		}
		case Type.Absolute_Y:
		{
			Vector3 pos = target.transform.position;
			pos.y = offset;
			transform.position = pos;
			break;
		}
		case Type.Jitter_Position:
		{
			// Each axis gets an independent uniform offset in [-p, p], taken from the matching
			// paramFloat4 component.
			float addX = Random.Range( -paramFloat4.x, paramFloat4.x );
			float addY = Random.Range( -paramFloat4.y, paramFloat4.y );
			float addZ = Random.Range( -paramFloat4.z, paramFloat4.z );
			transform.position += new Vector3( addX, addY, addZ );
			break;
		}
		case Type.Jitter_Scale:
		{
			// One random value from paramFloat4.x is added to all three axes, so the scale changes
			// evenly.
			float randomValue = Random.Range( -paramFloat4.x, paramFloat4.x );
			transform.localScale += new Vector3( randomValue, randomValue, randomValue );
			break;
		}
		case Type.Jitter_ScaleXYZ:
		{
			float randomValueX = Random.Range( -paramFloat4.x, paramFloat4.x );
			float randomValueY = Random.Range( -paramFloat4.y, paramFloat4.y );
			float randomValueZ = Random.Range( -paramFloat4.z, paramFloat4.z );
			transform.localScale += new Vector3( randomValueX, randomValueY, randomValueZ);
			break;
		}
		case Type.Jitter_Rotation:
		{
			float addX = Random.Range( -paramFloat4.x, paramFloat4.x );
			float addY = Random.Range( -paramFloat4.y, paramFloat4.y );
			float addZ = Random.Range( -paramFloat4.z, paramFloat4.z );
			
			transform.Rotate( addX, addY, addZ );
			break;
		}
        case Type.Absolute_Rot:
        {
            transform.rotation = Quaternion.Euler( paramFloat4.x, paramFloat4.y, paramFloat4.z );
            break;
        }
        case Type.Absolute_Pos:
        {
            transform.position = new Vector3( paramFloat4.x, paramFloat4.y, paramFloat4.z );
            break;
        }
        }
	}

	/// <summary>
	/// For Relative_CenterObjectInPC, the target is swapped to the EffectController's centerObject
	/// when one is set, so the offset in Update is measured from it.
	/// </summary>
	private void SetTarget(GameObject inTarget)
	{
		target = inTarget;
		if(transformType == Type.Relative_CenterObjectInPC)
		{
			EffectController ec = target.GetComponent<EffectController>();
			if(ec && ec.centerObject)
			{
				target = ec.centerObject;
			}
		}
	}

	void Update()
	{
		// Absolute_Pos pins the position every frame; other modes first snap to the target, and
		// the switch below then adjusts the result.
		if(transformType == Type.Absolute_Pos)
		{
			transform.position = new Vector3( paramFloat4.x, paramFloat4.y, paramFloat4.z );
		}
		else if(target)
		{
			transform.position = target.transform.position;
		}

		switch(transformType)
		{
		case Type.Absolute_Y:
		{
			if(target)
			{
				Vector3 pos = target.transform.position;
				pos.y = offset;
				transform.position = pos;
			}
			break;
		}
		case Type.Relative_CenterYInPC:
		{
			if(target)
			{
				Vector3 pos = target.transform.position;
				EffectController ec = target.GetComponent<EffectController>();
				if(ec)
				{
					// Only y is replaced, with the EffectController centre plus offset; without
					// that component the object just follows the target.
					pos.y = ec.CenterPosition.y + offset;
				}
				transform.position = pos;
			}
			break;
		}
		case Type.Relative_TopYInPC:
		{
			if(target)
			{
				Vector3 pos = target.transform.position;
				PlayerController pc = target.GetComponent<PlayerController>();
				if(pc)
				{
					// skinHeight plus offset becomes the world y directly, not added to the
					// target's y: skinHeight 1.8 and offset 0.2 give y 2.0.
					pos.y = pc.skinHeight + offset;
				}
				transform.position = pos;
			}
			break;
		}
		case Type.Relative_CenterObjectInPC:
		{
			if(target)
			{
				// paramFloat4's x, y and z act as a world-space offset from the target.
				transform.position = target.transform.position + new Vector3( paramFloat4.x, paramFloat4.y, paramFloat4.z );
			}
			break;
		}
        case Type.Absolute_Rot:
        {
            // Rotation is re-applied every frame, so other changes to it do not persist.
            transform.rotation = Quaternion.Euler( paramFloat4.x, paramFloat4.y, paramFloat4.z );
            break;
        }
        }
	}
}
