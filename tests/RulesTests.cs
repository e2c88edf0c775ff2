/*
 * Each test drives the running game through the static helpers of Game: it launches, joins a game,
 * waits for a round, then types, clicks or waits, and reads back animator flags, shown panels, UI
 * text, saved prefs and database values. Every test calls Launch first, so each one starts from
 * its own launch. Win lines are checked by putting daubs straight into WinManager on the engine
 * thread, while card matching, party codes and ranking go through typed input and database JSON
 * seeded at launch.
 */
using System.Linq;
using Xunit;
using static Game;

/// <summary>The rules that the jobs rest on, each group of cases through the scenes of the example.</summary>
public class RulesTests
{
    static bool Flashing(int square)
    {
        // Squares are numbered 1 to 25, and a square flashes once a typed word has matched it.
        return Get<UnityEngine.Animator>("Square " + square).GetBool("isFlashing");
    }

    [Fact]
    public void WinManager_RowsColumnsAndBothDiagonalsWinButFourInALineDoesNot()
    {
        Launch();
        JoinPublicGame();
        WaitForRound();
        WinManager win = Get<WinManager>("Win Manager");
        UnityEngine.GameObject panel = Get<UnityEngine.Transform>("Level Complete Panel").gameObject;
        System.Func<(int, int)[], bool> wins = squares =>
        {
            // The reset, the hidden panel and the daubs all run in one invoke, so each case starts
            // from an empty board and a hidden panel; without the reset, one win would leave the
            // panel shown and every later case would pass.
            UnityEngine.Engine.Invoke(() =>
            {
                win.ResetForNextRound();
                panel.SetActive(false);
                foreach ((int x, int y) in squares)
                {
                    win.addDaubToWin(x, y);
                }
            });
            return Shown("Level Complete Panel") != null;
        };
        for (int i = 0; i < 5; i++)
        {
            // For i = 2 the row case daubs (2,0) to (2,4) and the column case daubs (0,2) to
            // (4,2).
            Assert.True(wins(Enumerable.Range(0, 5).Select(j => (i, j)).ToArray()));
            Assert.True(wins(Enumerable.Range(0, 5).Select(j => (j, i)).ToArray()));
        }
        Assert.True(wins(new[] { (0, 0), (1, 1), (2, 2), (3, 3), (4, 4) }));
        Assert.True(wins(new[] { (0, 4), (1, 3), (2, 2), (3, 1), (4, 0) }));
        Assert.False(wins(new[] { (0, 1), (1, 1), (2, 1), (3, 1) }));
        Assert.False(wins(new[] { (4, 0), (4, 1), (4, 2), (4, 3) }));
        // Six daubs that leave out the centre (2,2), so neither diagonal is complete.
        Assert.False(wins(new[] { (1, 1), (2, 2), (3, 3), (4, 4), (0, 4), (4, 0) }));
    }

    [Fact]
    public void CardManager_MatchesCardWordsInAnyCaseAndEachSquareOnce()
    {
        Launch();
        JoinPublicGame();
        WaitForRound();
        string[] card = Card();
        Type("notaword");
        Assert.DoesNotContain(Enumerable.Range(1, 25), Flashing);
        // The same word in upper and lower case, then typed again on the next line, still lights
        // only square 1, as the check for exactly squares 1 to 4 shows.
        Type(card[0].ToUpper() + " " + card[0]);
        Type(card[0]);
        Type(card[1] + " " + card[2] + " " + card[3]);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(1, 25).Where(Flashing));
        Assert.Null(Shown("Level Complete Panel"));
        Type(card[4]);
        Assert.NotNull(Shown("Level Complete Panel"));
        Wait(20f);
        Assert.DoesNotContain(Enumerable.Range(1, 25), Flashing);
    }

    [Fact]
    public void PartyPlayManager_CodesAreTrimmedLowercasedAndAtLeastEightLong()
    {
        Launch();
        Click("MenuManager.OpenPrivateGamesMenu");
        // After trimming, abcdefg is seven characters long, so it is rejected, nothing is written
        // to the database and the button stays usable.
        Type("  abcdefg  ");
        Click("PartyPlayManager.OnCreatePrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("You must enter an ID of at least 8 characters.", Text("Party Status Text"));
        Assert.Null(Db("partyPlay/abcdefg"));
        Assert.True(Get<UnityEngine.UI.Button>("Create Button").interactable);
        Type(" abc ");
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("You must enter an ID of at least 8 characters.", Text("Party Status Text"));

        Type("  MyParty1 ");
        Click("PartyPlayManager.OnCreatePrivateButtonPress");
        Wait(0.1f);
        // The code is stored under its trimmed, lowercased form, so joining later with MYPARTY1
        // finds the same game.
        Assert.Equal(UserId, Db("partyPlay/myparty1/hostId"));
        Type("MYPARTY1");
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Assert.Equal("myparty1", PlayerPrefsManager.GetGameName());
    }

    /// <summary>Plays round one of a public game against the seeded times of other players.</summary>
    static void PlayRoundOne(string times, bool bingo)
    {
        Launch("{\"multigames\":{\"currentLobbyGame\":\"game1\",\"game1\":{\"playerTimes\":{\"one\":" + times + "}}}}");
        JoinPublicGame();
        WaitForRound();
        Wait(2f);
        if (bingo)
        {
            TypeFirstRow();
        }
        Wait(18f + 8.1f);
    }

    [Fact]
    public void TingoLobbyManager_RanksByTimeWithDNFLastAndNoBingoLoses()
    {
        // The player types only after waiting 2 seconds, so the player ranks behind all three
        // timed entries, and the DNF entry is placed after the player.
        PlayRoundOne("{\"Ann\":0.5,\"Bob\":1,\"Cy\":1.5,\"Di\":\"DNF\"}", true);
        Assert.Equal("You ranked 4 out of 5", Text("Round Results"));
        Assert.Equal("You did not make it. Sorry.", Text("Advancement"));
        Assert.Equal(new[] { "Ann", "Bob", "Cy", "Guest " + UserId, "Di" }, Enumerable.Range(1, 5).Select(i => Text("Winner Name " + i)));
        Assert.Equal(1, Manager.GetGamesLost());

        PlayRoundOne("{\"Di\":\"DNF\"}", true);
        Assert.Equal(new[] { "Guest " + UserId, "Di" }, Enumerable.Range(1, 2).Select(i => Text("Winner Name " + i)));
        Assert.Equal("Congrats. You won 2 points!", Text("Advancement"));

        // Without a bingo the player loses even though the only opponent did not finish.
        PlayRoundOne("{\"Di\":\"DNF\"}", false);
        Assert.Equal("You did not finish a bingo. You lost.", Text("Advancement"));
        Assert.Equal(1L, Db("users/" + UserId + "/gamesLost"));
    }
}
