/*
 * Debug scene harness. On Awake it sets every Player- and Monster-tagged PlayerController to
 * ignore colliders and collects both tag lists, and on Start the camera follows the current
 * player. OnGUI draws buttons that move the current player and the first monster toward each
 * other, or send the player OnHit, OnGroggy and OnSkill messages.
 */
using UnityEngine;

public class TestCenter : MonoBehaviour
{
	GameObject[]	players;
	GameObject[]	monsters;
	int curPlayer =0;

	/// <summary>
	/// This property and every button index players[curPlayer] or monsters[0], so the scene needs
	/// at least one object with each tag.
	/// </summary>
	public	GameObject	CurPlayer
	{
		get { return players[curPlayer]; }
	}
	void SetTestPlayers(string tag)
	{
		GameObject[] gos = GameObject.FindGameObjectsWithTag(tag);

		foreach (GameObject go in gos)
		{
			PlayerController baseCtrl = go.GetComponent<PlayerController>();
			if (baseCtrl)
				baseCtrl.IgnoreCollider = true;		
		}
	}
	void SetCurPlayer(GameObject player)
	{
		// Matches by reference; when nothing matches, curPlayer and the camera stay unchanged.
		for (int i=0;i<players.Length;++i)
		{
			if (players[i] == player)
			{
				curPlayer = i;
				SetCamera(curPlayer);
			}
		}
	}
	void SetCamera(int nPlayer)
	{
		// Every caller passes curPlayer, so the camera target and the player given the 0.3 impact
		// time are the same object.
		Camera.main.SendMessage("SetTarget", players[nPlayer], SendMessageOptions.DontRequireReceiver );

		players[curPlayer].SendMessage("SetImpactTime", 0.3f, SendMessageOptions.DontRequireReceiver );
	}
	void NextPlayer()
	{
		// Wraps around: with three players, index 2 moves to 0.
		curPlayer = (curPlayer + 1) % players.Length;
		SetCamera(curPlayer);
	}
    void Initialize()
    {
		// Runs before the arrays are filled, because SetTestPlayers does its own tag lookup.
		SetTestPlayers("Player");
		SetTestPlayers("Monster");

		players = GameObject.FindGameObjectsWithTag("Player");
		monsters = GameObject.FindGameObjectsWithTag("Monster");
    }
	void Awake()
	{
		Initialize();
	}
	void Start ()
	{
		SetCamera(curPlayer);
	}
	void Update ()
	{
	}

	void OnGUI()
	{
		// Button rectangles use a 1280x720 layout scaled to the screen. On a 1920x1080 screen both
		// factors are 1.5, so the ATTACK button at x 200 is drawn at x 300.
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity,
	   new Vector3(Screen.width / 1280.0f, Screen.height / 720.0f, 1.0f));
		
		if (GUI.Button(new Rect(200f,10f,80f,50f), "ATTACK"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();
			if (baseCtrl)
				baseCtrl.SetState(baseCtrl.MoveTarget(monsters[0], false));
		}

		// DAMAGE and CRUSH run the same code, moving the first monster toward the current player.
		if (GUI.Button(new Rect(290f,10f,80f,50f), "DAMAGE"))
		{
			PlayerController baseCtrl = monsters[0].GetComponent<PlayerController>();
			if (baseCtrl)
				baseCtrl.SetState(baseCtrl.MoveTarget(players[curPlayer], false));
		}

		if (GUI.Button(new Rect(290f,60f,80f,50f), "FDAMAGE"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();
			if (baseCtrl)
			{
				// The F buttons skip movement and send a HitInfo from the first monster straight
				// to the current player, with the damage type set by each button.
				HitInfo info = new HitInfo(monsters[0].GetComponent<PlayerController>(), baseCtrl, 0);
				info.Type = HitInfo.DamageType.Hit;
				baseCtrl.SendMessage("OnHit", info );
			}
		}
		
		if (GUI.Button(new Rect(380f,10f,80f,50f), "CRUSH"))
		{
			PlayerController baseCtrl = monsters[0].GetComponent<PlayerController>();
			if (baseCtrl)
				baseCtrl.SetState(baseCtrl.MoveTarget(players[curPlayer], false));
		}

		if (GUI.Button(new Rect(380f,60f,80f,50f), "FCRUSH"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();
			if (baseCtrl)
			{
				HitInfo info = new HitInfo(monsters[0].GetComponent<PlayerController>(), baseCtrl, 0);
				info.Type = HitInfo.DamageType.Crush;
				baseCtrl.SendMessage("OnHit", info );
			}
		}

		if (GUI.Button(new Rect(470f,10f,80f,50f), "FLY_DMG"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();

			if (baseCtrl)
			{
				HitInfo info = new HitInfo(monsters[0].GetComponent<PlayerController>(), baseCtrl, 0);
				info.Type = HitInfo.DamageType.FlyDamage;
				baseCtrl.SendMessage("OnHit", info );
			}
		}

		if (GUI.Button(new Rect(560f,10f,80f,50f), "STUN"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();
			
			if (baseCtrl)
			{
				HitInfo info = new HitInfo(monsters[0].GetComponent<PlayerController>(), baseCtrl, 0);
				baseCtrl.SendMessage("OnGroggy", 4.0f, SendMessageOptions.DontRequireReceiver );
				baseCtrl.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver );
			}
		}

		if (GUI.Button(new Rect(650f,10f,80f,50f), "SKILL"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();
			
			if (baseCtrl)
			{
				baseCtrl.SendMessage("OnSkill", SendMessageOptions.DontRequireReceiver );
			}
		}

		if (GUI.Button(new Rect(740f,10f,80f,50f), "DIE"))
		{
			PlayerController baseCtrl = players[curPlayer].GetComponent<PlayerController>();

			if (baseCtrl)
			{
				// HP is set to 1 before the hit, and the third HitInfo argument is 1 where the
				// other buttons pass 0.
				baseCtrl.characterInfo.HP = 1;
				HitInfo info = new HitInfo(monsters[0].GetComponent<PlayerController>(), baseCtrl, 1);
				baseCtrl.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver );
			}
		}
	}
}
