using UnityEngine;
using CSDataLibrary;

public class ArenaOpponentDefenceSlot : ArenaOpponentUserSlot
{
    /// <summary>
    /// Win and Lose, like RevengeComplete, BattleDateLabel and DrawNoBattle, are used without null
    /// checks, so each must be assigned.
    /// </summary>
    public GameObject Win = null;
    public GameObject Lose = null;
    public UILabel BattleDateLabel = null;

    public GameObject RevengeComplete = null;
    public GameObject DrawNoBattle = null;

    public override long BATTLE_TARGET
    { get { return currentInfo.battle_id; } }

    /// <summary>
    /// Runs the base setup and then overrides its button state for defence history. Battle shows
    /// only after a LOSE, BattleAgain is always off, both Visit objects are off, and BattleStats is
    /// always on.
    /// </summary>
    public override void Initialize( ArenaOpponentInformation info )
    {
        base.Initialize( info );

        Win.SetActive( info.status == ARENA_BATTLE_STATUS.WIN );
        Lose.SetActive( info.status == ARENA_BATTLE_STATUS.LOSE );
        RevengeComplete.SetActive( info.status == ARENA_BATTLE_STATUS.REVENGE_FINISH );
        BattleDateLabel.text = info.battleTime.ToString();

        Battle.SetActive( info.status == ARENA_BATTLE_STATUS.LOSE );
        if(BattleAgain)BattleAgain.SetActive(false);

        DrawNoBattle.SetActive( info.status == ARENA_BATTLE_STATUS.DRAW );

        Visit.SetActive( false );
        VisitComplete.SetActive( false );
        BattleStats.SetActive( true );
    }
}
