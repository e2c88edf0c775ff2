/*
 * Drives the gameplay scene through the static helpers of Game. Each test launches, sometimes with
 * a database seeded from a JSON string, joins or hosts a game and lets simulated time pass with
 * Wait. It then checks on-screen texts, shown objects and the database under multigames/<game> or
 * partyPlay/<code>. Timing carries the checks: a round's start countdown, its roughly twenty
 * seconds of play and the results that follow are reached by adding up the waits, so moving one
 * wait shifts every later assertion. Counts come back from Db as long and word lists as
 * List<object>.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>The jobs of the scene "02 Gameplay", each from the start as a player runs it.</summary>
public class GameplayTests
{
    /// <summary>
    /// This is the name a guest ranks under: Guest followed by the current user id. The tests read
    /// playerTimes entries by this key.
    /// </summary>
    static string PlayerName => "Guest " + UserId;

    [Fact]
    public void Job17_APublicLobbyCountsDownWithItsPlayersNameAndCard()
    {
        Launch();
        string game = JoinPublicGame();
        Wait(1f);
        // The countdown text is cut down to its number. One second after joining, it is expected
        // to be between 55 and 59.
        Assert.InRange(int.Parse(Text("Lobby Countdown").Replace("Game begins in ", string.Empty)), 55, 59);
        Assert.Equal("1 players", Text("Player Count"));
        Assert.Equal(1L, Db("multigames/" + game + "/playerCount"));
        Assert.Equal(game, Text("Lobby Name"));
        // A player who has joined is entered in round one's times as DNF until a time is recorded.
        Assert.Equal("DNF", Db("multigames/" + game + "/playerTimes/one/" + PlayerName));
        // The card on screen must hold the game's round1Words, in the same order.
        Assert.Equal(((List<object>)Db("multigames/" + game + "/round1Words")).Select(w => w.ToString()), Card());
    }

    [Fact]
    public void Job18_TheHostStartsThePrivateCountdown()
    {
        // Seeds a private game that someone else hosts, with one player and not in progress.
        // Joining it should raise the count to 2 and show no start button.
        Launch("{\"partyPlay\":{\"otherhost\":{\"hostId\":\"someone else\",\"gameInProgress\":0,\"playerCount\":1,\"gameStartIn30\":false,\"gameStartTime\":0,\"round1Words\":[\"a\",\"b\"]}}}");
        Click("MenuManager.OpenPrivateGamesMenu");
        Type("otherhost");
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("Waiting for host to start the countdown...", Text("Lobby Countdown"));
        Assert.Null(Shown("Host Start Button"));
        Assert.Equal("2 players", Text("Player Count"));

        // Leaving that lobby and hosting a new code makes this player the host, and only then does
        // the start button show.
        Click("TingoLobbyManager.ExitLobby");
        HostPrivateGame("myparty1");
        Assert.NotNull(Shown("Host Start Button"));
        Assert.Equal("Start a 30 second countdown by pressing the button below when ready.", Text("Lobby Countdown"));
        Click("TingoLobbyManager.OnHostStartPress");
        // 0.1 seconds into the 30-second countdown, the whole seconds left read 29, and
        // gameInProgress is already 1.
        Wait(0.1f);
        Assert.Equal(1L, Db("partyPlay/myparty1/gameInProgress"));
        Assert.Equal("Game begins in 29", Text("Lobby Countdown"));
        Assert.Equal("myparty1", Text("Lobby Name"));
    }

    [Fact]
    public void Job19_ARoundCountsDownAndARowIsABingo()
    {
        Launch();
        string game = JoinPublicGame();
        // Waits up to 65 seconds, longer than the 55 to 59 left on the lobby countdown, for the
        // lobby canvas to hide.
        WaitUntil(() => Shown("Lobby Canvas") == null, 65f);
        Wait(0.1f);
        // The start countdown is traced from here: it reads 4 at 0.1 s, 1 after 4.1 s more and GO
        // after one more second, when the round timer reads 19.
        Assert.Equal("Get Ready! Round starts in 4", Text("Level Start Countdown Text"));
        Assert.Null(Shown("Lobby Canvas"));
        Wait(4.1f);
        Assert.Equal("1", Text("Countdown Number"));
        Wait(1f);
        Assert.Equal("GO", Text("Countdown Number"));
        Assert.Null(Shown("Level Start Countdown"));
        Assert.Equal("19", Text("Round Timer"));
        Wait(2f);
        string[] card = Card();
        // The first word, typed in upper case, is expected to flash square 1. The next four words
        // complete the first row as a bingo.
        Type(card[0].ToUpper());
        Assert.True(Get<Animator>("Square 1").GetBool("isFlashing"));
        Type(string.Join(" ", card.Skip(1).Take(4)));
        Assert.NotNull(Shown("Level Complete Panel"));
        // Typed two seconds after GO, the row's time is recorded between 2.1 and 2.3 seconds.
        object time = Db("multigames/" + game + "/playerTimes/one/" + PlayerName);
        Assert.InRange(System.Convert.ToDouble(time), 2.1, 2.3);
        // 18 more seconds take the round past its end, after which the complete panel hides and
        // the stats canvas shows.
        Wait(18f);
        Assert.Null(Shown("Level Complete Panel"));
        Assert.NotNull(Shown("Stats Canvas"));
    }

    [Fact]
    public void Job20_TheTopHalfAdvanceAndTheLastTwoDecideTheWinner()
    {
        // Round one is seeded with times 0.5, 9.25 and DNF, and round two already holds a 9.5.
        // With this player near 2 seconds, the ranking is 0.5, this player, 9.25, then DNF, which
        // is 2 of 4.
        Launch("{\"multigames\":{\"currentLobbyGame\":\"game2\",\"game2\":{\"playerTimes\":{\"one\":{\"Ann\":0.5,\"Bob\":\"DNF\",\"Cy\":9.25},\"two\":{\"Cy\":9.5}}}}}");
        string game = JoinPublicGame();
        WaitForRound();
        Wait(2f);
        TypeFirstRow();
        // 18 seconds reach the round's end, and 8.1 more allow the results to show.
        Wait(18f + 8.1f);
        Assert.Equal("You ranked 2 out of 4", Text("Round Results"));
        Assert.Equal("Congrats. You made it to the next round.", Text("Advancement"));
        Assert.Equal(new[] { "Ann", PlayerName, "Cy", "Bob" }, Enumerable.Range(1, 4).Select(i => Text("Winner Name " + i)));
        Assert.Equal("0.5", Text("Winner Time 1"));
        Assert.Equal("DNF", Text("Winner Time 4"));
        // With four players, the cutoff line shows after place 2, so the top half goes through to
        // round two.
        Assert.NotNull(Shown("Round Cutoff 2"));
        Assert.Equal(((List<object>)Db("multigames/" + game + "/round2Words")).Select(w => w.ToString()), Card());

        // 15 seconds after the results, round 2's start countdown begins.
        Wait(15f);
        Assert.Equal("Get Ready! Round starts in 4", Text("Level Start Countdown Text"));
        Assert.Equal("2", Text("Round Number"));
        WaitForRound();
        Wait(1f);
        TypeFirstRow();
        // This time the row is typed one second after GO, so 19 seconds reach the round's end
        // before the same 8.1.
        Wait(19f + 8.1f);
        // Against the seeded 9.5, this player places 1 of 2 and wins. The user's record then holds
        // 1 game won, 2 rounds won and 3 points.
        Assert.Equal("You ranked 1 out of 2", Text("Round Results"));
        Assert.Equal("Congrats. You won 3 points!", Text("Advancement"));
        Assert.Equal(1, Manager.GetGamesPlayed());
        Assert.Equal(1L, Db("users/" + UserId + "/gamesWon"));
        Assert.Equal(2L, Db("users/" + UserId + "/roundsWon"));
        Assert.Equal(3L, Db("users/" + UserId + "/pointsWon"));
    }

    [Fact]
    public void Job20_ANameWithACharacterThatKeysForbidIsRanked()
    {
        // The account's name holds a slash, which database keys cannot contain. The name is
        // expected to be ranked and shown with an underscore in its place.
        Launch(facebookAccount: "AC/DC Fan <fan@example.com>");
        Click("FBScript.FBlogin");
        Wait(0.1f);
        JoinPublicGame();
        WaitForRound();
        Wait(2f);
        TypeFirstRow();
        Wait(18f + 8.1f);
        Assert.Equal("You ranked 1 out of 1", Text("Round Results"));
        Assert.Equal("AC_DC Fan", Text("Winner Name 1"));
    }

    [Fact]
    public void Job21_SpectatorModeTakesThePlayerOutAndBack()
    {
        Launch();
        string game = JoinPublicGame();
        // Spectating takes this player's count and round-one DNF entry out of the game, and
        // toggling back restores both.
        Click("TingoLobbyManager.OnToggleSpectatorModePress");
        Wait(0.1f);
        Assert.Null(Shown("Word Input"));
        Assert.Equal("ENABLE PLAY MODE", Text("Spectator Button Text"));
        Assert.Equal(0L, Db("multigames/" + game + "/playerCount"));
        Assert.Null(Db("multigames/" + game + "/playerTimes/one/" + PlayerName));
        Click("TingoLobbyManager.OnToggleSpectatorModePress");
        Assert.NotNull(Shown("Word Input"));
        Assert.Equal("ENABLE SPECTATOR MODE", Text("Spectator Button Text"));
        Assert.Equal(1L, Db("multigames/" + game + "/playerCount"));
        Assert.Equal("DNF", Db("multigames/" + game + "/playerTimes/one/" + PlayerName));

        // A third toggle spectates through a whole round, after which the round time reads
        // Spectator Mode.
        Click("TingoLobbyManager.OnToggleSpectatorModePress");
        WaitForRound();
        Wait(20f);
        Assert.Equal("Spectator Mode.", Text("Round Time"));
    }

    [Fact]
    public void Job22_ExitingTheLobbyTakesThePlayerOut()
    {
        Launch();
        string game = JoinPublicGame();
        // Leaving the lobby returns to the main menu and removes this player's count and time
        // entry from the game.
        Click("TingoLobbyManager.ExitLobby");
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);
        Assert.Equal(0L, Db("multigames/" + game + "/playerCount"));
        Assert.Null(Db("multigames/" + game + "/playerTimes/one/" + PlayerName));
    }

    [Fact]
    public void Job23_EveryThirdPublicGameShowsAnAdUnlessAdsAreRemoved()
    {
        Launch();
        // The games-played count starts at 1. The first exit shows no ad. The second exit is the
        // third game, so it shows the ad and resets the count to 0.
        PlayerPrefsManager.SetGamesPlayed(1);
        JoinPublicGame();
        Click("TingoLobbyManager.ExitGame");
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);
        Assert.DoesNotContain("showing ad", Log.ToString());
        JoinPublicGame();
        Click("TingoLobbyManager.ExitGame");
        Assert.Contains("Ads stand-in: showing ad 'rewardedVideo'", Log.ToString());
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);
        Assert.Equal(0, PlayerPrefsManager.GetGamesPlayed());

        // After ads are removed, the count is set to 2 so the next game would be the third. The
        // log is cleared so that only that game's lines are checked.
        Engine.Invoke(Manager.UpdateRemovedAds);
        PlayerPrefsManager.SetGamesPlayed(2);
        Log.GetStringBuilder().Clear();
        JoinPublicGame();
        Click("TingoLobbyManager.ExitGame");
        Assert.DoesNotContain("showing ad", Log.ToString());
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);
    }

    [Fact]
    public void Job23_APrivateGamesWinnerHasTheServerResetIt()
    {
        Launch();
        HostPrivateGame("myparty1");
        Click("TingoLobbyManager.OnHostStartPress");
        // The hosted round-one words, joined into one string so they can be compared after the
        // reset.
        string oldWords = string.Join(" ", (List<object>)Db("partyPlay/myparty1/round1Words"));
        WaitForRound();
        Wait(1f);
        TypeFirstRow();
        // Alone in a private game, the winner is expected to get 2 points, where the public game
        // in Job20 gave 3.
        Wait(19f + 8.1f);
        Assert.Equal("Congrats. You won 2 points!", Text("Advancement"));
        // After the exit, the game is expected to be reset: not in progress, no playerTimes, new
        // round-one words and the same host id.
        Click("TingoLobbyManager.ExitGame");
        Wait(0.1f);
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);
        Assert.Equal(0L, Db("partyPlay/myparty1/gameInProgress"));
        Assert.Null(Db("partyPlay/myparty1/playerTimes"));
        Assert.NotEqual(oldWords, string.Join(" ", (List<object>)Db("partyPlay/myparty1/round1Words")));
        Assert.Equal(UserId, Db("partyPlay/myparty1/hostId"));
    }

    [Fact]
    public void Job24_TheLobbyNameButtonBecomesOpaque()
    {
        Launch();
        JoinPublicGame();
        // Pressing the lobby name makes both the button's image and its text fully opaque, with
        // alpha 1.
        Click("TingoLobbyManager.OnLobbyNameButtonPress");
        Assert.Equal(1f, Get<Image>("Lobby Name Button").color.a);
        Assert.Equal(1f, Get<Text>("Lobby Name").color.a);
    }
}
