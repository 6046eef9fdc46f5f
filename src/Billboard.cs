/*
 * Turns the object every frame to face the main camera, optionally around the vertical axis only,
 * and can shift it toward the camera from where it started.
 */
using UnityEngine;

//
// ビルボードコンポーネント
//
public class Billboard : MonoBehaviour
{
	public bool IgnoreAxisY = true;

	public bool IgnoreInitialRotation;

	public bool bReverse;

	public float offset;

	Quaternion originalRotation;

	Vector3 originalPosition;


	// Use this for initialization
	void Start ()
	{
		if (!IgnoreInitialRotation)
		{
			// Kept so Update can reapply the authored rotation on top of the look rotation.
			originalRotation = transform.rotation;
		}

		originalPosition = transform.position;
	}

	// Update is called once per frame
	void Update ()
	{
		//
		// カメラの位置からオブジェクトの位置を引いて
		// オブジェクトからカメラに向かうベクトルを求める
		//
		Vector3 dir = Camera.main.transform.position - transform.position;

		//
		// もしY軸の回転を無視する場合はY軸の要素を削除
		//
		if (IgnoreAxisY)
		{
			dir.y = 0f;
		}

		//
		// 現在の回転情報をすべて無視する場合はLookRotationを設定し
		// そうでない場合はLookRotationに初期回転を加算する
		//
		if (IgnoreInitialRotation)
		{
			transform.rotation = Quaternion.LookRotation(dir);
		}
		else
		{
			transform.rotation = Quaternion.LookRotation(dir) * originalRotation;
		}

		if (bReverse)
		{
			// A local 180° turn about Y, so the object's forward axis points away from the camera
			// instead of toward it.
			Quaternion q = Quaternion.Euler(0, -180, 0);

			transform.rotation = transform.rotation * q;
		}

		if (offset != 0 )
		{
			// Measured from the Start position, so the shift never accumulates; with offset 0.5
			// the object sits half a unit toward the camera.
			transform.position =
				originalPosition 
					+ (Camera.main.transform.position - originalPosition).normalized * offset;
		}
	}
}
