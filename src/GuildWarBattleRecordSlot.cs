/*
 * Fills one battle record row with both sides' leader faces, names and levels, the result icon,
 * the flag markers and the battle time. It also opens the replay report for that row. Initialize
 * stores the defence mode and the battle id, and the replay coroutine reads both later.
 * OnBattleReport starts that coroutine, and a flag that both of its exits clear keeps it to one
 * run at a time.
 */
using System;
using System.Collections;
using Assets.script.Guild.GuildWar;
using UnityEngine;

public class GuildWarBattleRecordSlot : MonoBehaviour
{
	[Serializable]
	public class UserInfo
	{
		public UITexture Face;
		public UILabel Level;
		public UILabel Name;
		public GameObject[] Flags;
	}
	public GameObject Win;
	public GameObject Draw;
	public GameObject Lose;
	public UserInfo GuildMember;
	public UserInfo Opponent;
	public UILabel BattleTime;
	public BattleReportScript battleReportScript;

	/// <summary>
	/// Set from the list's mode. It decides which side's flags show and whether the replay teams
	/// are swapped.
	/// </summary>
	bool isDefender;
	private long battleId;

	private bool bReplayReporting = false;

	public void Initialize(bool isDefenceInfo, BattleRecordInfo info)
	{
		isDefender = isDefenceInfo;
		battleId = info.battle_id;
		
		GuildMember.Name.text = info.name;
		GuildMember.Level.text = string.Format("Lv.{0}", info.level);
		var leader = new CharacterInformation{ vnum = info.leader_vnum, cnum = info.leader_cnum };
		Texture faceTex = UtilFunctions.GetTextureLoader().GetFace(leader.FACE);
		// A null face is still assigned, so a reused slot never keeps the face from its previous
		// record.
		if (faceTex != null)
			GuildMember.Face.mainTexture = faceTex;
		else
			GuildMember.Face.mainTexture = null;


		Opponent.Name.text = info.opponent_name;
		Opponent.Level.text = string.Format("Lv.{0}", info.opponent_level);
		var opponentLeader = new CharacterInformation{ vnum = info.opponent_leader_vnum, cnum = info.opponent_leader_cnum };
		Texture opponentFaceTex = UtilFunctions.GetTextureLoader().GetFace(opponentLeader.FACE);
		if (opponentFaceTex != null)
			Opponent.Face.mainTexture = opponentFaceTex;
		else
			Opponent.Face.mainTexture = null;

		// The status string is parsed by enum name. Only WIN, DRAW and LOSE change the icons, so
		// any other member leaves them as the row's previous record set them.
		switch ((BattleResult)(int)Enum.Parse(typeof(BattleResult), info.status))
		{
			case BattleResult.WIN:
				Win.SetActive(true);
				Lose.SetActive(false);
				Draw.SetActive(false);
				break;
			case BattleResult.DRAW:
				Win.SetActive(false);
				Lose.SetActive(false);
				Draw.SetActive(true);
				break;
			case BattleResult.LOSE:
				Win.SetActive(false);
				Lose.SetActive(true);
				Draw.SetActive(false);
				break;
		}
		
		// 방어일때
		if (isDefenceInfo)
		{
			// Only one side shows flags. With 3 markers and lost_flags 2, markers 0 and 1 show,
			// marker 2 hides, and every member-side marker hides.
			for (int i = 0; i < info.lost_flags; i++)
				Opponent.Flags[i].SetActive(true);
			for (int i = info.lost_flags; i < Opponent.Flags.Length; i++)
				Opponent.Flags[i].SetActive(false);
			for (int i = 0; i < GuildMember.Flags.Length; i++)
				GuildMember.Flags[i].SetActive(false);
		}
		else // 공격일때
		{
			for (int i = 0; i < info.take_flags; i++)
				GuildMember.Flags[i].SetActive(true);
			for (int i = info.take_flags; i < GuildMember.Flags.Length; i++)
				GuildMember.Flags[i].SetActive(false);
			for (int i = 0; i < Opponent.Flags.Length; i++)
				Opponent.Flags[i].SetActive(false);
		}

		// The time text appears only for battles on the same calendar date as the manager's
		// current time. Older battles show no time.
		if (UserDataManager.Instance().Now.Date == info.battleDateTime.Date)
			BattleTime.text = UtilFunctions.MakeTimeSpanString(info.battleDateTime);
		else
			BattleTime.text = string.Empty;
	}
	public void OnBattleReport()
	{
		// Taps are ignored while a replay is still being fetched or shown.
		if (bReplayReporting == true)
			return;
		bReplayReporting = true;
		StartCoroutine(GetBattleReplayData());
	}

	protected IEnumerator GetBattleReplayData()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		// 리플레이 데이타 받아오기
		string replay_data = string.Empty;
		yield return StartCoroutine(UserDataManager.Instance().GetGuildWarBattleReplayData(battleId, (replay_str) =>
		                                                                                    {
			replay_data = replay_str;
		}));
		
		// loading창 닫기
		loading.SendMessage("SetDestroy");
		
		// 데이타가 없다면 통보
		if (string.IsNullOrEmpty(replay_data))
		{
			yield return MessageBox.ShowOk("Text_Err_ReplayData", r => { });
			bReplayReporting = false;
			yield break;
		}
		
		// The replay string is loaded into the shared report table before its two teams are read
		// out.
		BattleReportTableScript.Instance().ToObject(replay_data);
		
		BattleReportScript.BattleInfo[] _myTeam;
		BattleReportScript.BattleInfo[] _EnemyTeam;
		BattleReportTableScript.Instance().DataReporting(out _myTeam, out _EnemyTeam);
		
		// Defender일 경우
		if (isDefender == true)
		{
			// 서로 뒤집어줌
			var temp = _myTeam;
			// For a defence record, the replay's enemy team is passed to the report as its first
			// team.
			_myTeam = _EnemyTeam;
			_EnemyTeam = temp;
		}
		
		battleReportScript.gameObject.SetActive(true);
		battleReportScript.isInit = false;
		battleReportScript.initialize(_myTeam, _EnemyTeam);
		bReplayReporting = false;
	}
}
