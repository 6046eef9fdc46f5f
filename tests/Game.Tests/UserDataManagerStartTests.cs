/*
 * Starts the game with no game server configured and checks that the standalone user data manager
 * is picked. It then checks that login runs without logged errors and produces the fixed local
 * account, its sixteen heroes and its parties. It shares the "Game" collection, so it does not run
 * in parallel with other tests that use the same singletons.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[Collection("Game")]
public class UserDataManagerStartTests
{
    [Fact]
    public void LocalManagerIsChosenWithoutAGameServerAndLogsInWithTheLocalAccount()
    {
        GameStart.EnsureTables();
        // An empty serverUrl is the precondition that makes UserDataManager.Instance() return the
        // standalone manager checked next.
        Assert.True(string.IsNullOrEmpty(AssetBundleManager.Instance().serverUrl));
        Assert.IsType<UserDataManagerStandalone>(UserDataManager.Instance());

        bool logged = false;
        // Login runs inside CaptureErrors, so any error logged during it fails the test through
        // the Assert.Empty that follows, even if Login returns true.
        List<string> errors = GameStart.CaptureErrors(delegate { logged = GameStart.Login(); });

        Assert.Empty(errors);
        Assert.True(logged);
        UserDataManager manager = UserDataManager.Instance();

        // UserDataManagerStandalone.Login's account, named after the machine's user.
        UserInfo user = manager.userinfo;
        Assert.Equal(System.Environment.UserName, user.username);
        Assert.Equal(11, user.level);
        Assert.Equal(10000000, user.gold);
        Assert.Equal(10000000, user.cash);
        Assert.True(user.GuestMode);

        // Its heroes (CreateTranscendenceHero, CreateTranscendenceMon), all of them rows of herodata.
        int[] vnums = manager.charInfo.Values.Select(c => c.vnum).ToArray();
        Assert.Equal(16, vnums.Length);
        Assert.Contains(87403, vnums);
        Assert.Contains(701402, vnums);
        // Every hero vnum must resolve in the hero table, so the tables loaded by EnsureTables and
        // the local account have to stay in step.
        Assert.All(vnums, v => Assert.NotNull(GameDataTable.Instance().GetHeroInfo(v)));
        CharacterInformation joker = manager.charInfo.Values.First(c => c.vnum == 90103);
        Assert.Equal(6, joker.star_rate);
        Assert.Equal(48, joker.level);
        Assert.Equal(4, joker.trans_level);

        // The dungeon party of its first two heroes, and the last active party copied from it.
        CharacterInformation[] heroes = manager.charInfo.Values.ToArray();
        Party dungeon = manager.partyInfo[PARTY_TYPE.DUNGEON][0];
        Assert.Equal(heroes[0].id, dungeon.slot0);
        Assert.Equal(heroes[1].id, dungeon.slot1);
        Assert.Equal(87403, manager.charInfo[dungeon.slot0].vnum);
        Party last = manager.partyInfo[PARTY_TYPE.LAST_ACTIVE_PARTY][0];
        // The last active party holds the same slot ids as the dungeon party, but it must be a
        // separate Party object.
        Assert.NotSame(dungeon, last);
        Assert.Equal(dungeon.slot1, last.slot1);
    }
}
