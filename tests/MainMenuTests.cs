/*
 * Exercises the main menu scene as a player would, through the static helpers of Game. Launch
 * starts the app, optionally with a Facebook account to sign in with, a JSON seed for the database
 * or music turned off. Click is given a handler as Type.Method, Type enters text and Wait advances
 * simulated time. Each test then checks what is shown, what PlayerPrefsManager keeps, what the
 * database holds and what is logged. Many answers, such as sign-in and the store's, arrive a frame
 * or more later, so most clicks are followed by a short Wait before results are read.
 */
using System.Linq;
using Facebook.Unity;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>The jobs of the scene "01 Main Menu", each from the start as a player runs it.</summary>
public class MainMenuTests
{
    /// <summary>
    /// The account the Facebook tests sign in with is a display name followed by an email in angle
    /// brackets. The tests expect the email part in the user record and the name part on screen.
    /// </summary>
    const string Account = "Jane Doe <jane@example.com>";
    const string FacebookError = "There was an error logging in to Facebook. Try clearing the cache and then try again.";

    /// <summary>
    /// Presses the Facebook sign-in button and waits 0.1 seconds for its answer to arrive before
    /// the caller checks anything.
    /// </summary>
    static void SignInWithFacebook()
    {
        Click("FBScript.FBlogin");
        Wait(0.1f);
    }

    [Fact]
    public void Job01_NobodySignedInIsSignedInAsAGuest()
    {
        Launch();
        // With no account, a guest is signed in at launch. Its id is kept as the guest user id and
        // shown as the referral id in settings.
        string userId = UserId;
        Assert.NotNull(userId);
        Assert.Equal(userId, PlayerPrefsManager.GetGuestUserId());
        Assert.NotNull(Shown("Guest Menu"));
        Assert.Null(Shown("Facebook Menu"));
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal(userId, Text("Referral Id Text"));
    }

    [Fact]
    public void Job02_FacebookSignInSwapsTheMenusAndSavesTheEmailAndPicture()
    {
        Launch(facebookAccount: Account);
        // Signing in with Facebook replaces the guest's user id with a different one.
        string guestId = UserId;
        SignInWithFacebook();
        string userId = UserId;
        Assert.NotEqual(guestId, userId);
        Assert.NotNull(Shown("Facebook Menu"));
        Assert.Null(Shown("Guest Menu"));
        Assert.Null(Shown("Loading Panel"));
        // The account's email, the current token and the profile picture are kept. The picture is
        // the very sprite FacebookManager holds.
        Assert.Equal("jane@example.com", Db("users/" + userId + "/email"));
        Assert.Equal(AccessToken.CurrentAccessToken.TokenString, PlayerPrefsManager.GetFBAccessToken());
        Sprite picture = Get<Image>("Profile Picture").sprite;
        Assert.True(picture);
        Assert.Same(FacebookManager.Instance.ProfilePic, picture);
    }

    [Fact]
    public void Job02_WithNoAccountTheErrorShowsAndTheMenusStay()
    {
        Launch();
        // A token kept beforehand must be cleared to empty when sign-in fails, which it does here
        // because Launch was given no account.
        PlayerPrefsManager.SetFBAccessToken("kept token");
        SignInWithFacebook();
        Assert.Equal(FacebookError, Text("Error Text"));
        Assert.Equal(string.Empty, PlayerPrefsManager.GetFBAccessToken());
        Assert.NotNull(Shown("Guest Menu"));
        Assert.Null(Shown("Facebook Menu"));
        Assert.Null(Shown("Loading Panel"));
    }

    [Fact]
    public void Job03_LinkingAGuestKeepsItsIdAndClearsTheKeptGuestId()
    {
        Launch(facebookAccount: Account);
        string guestId = UserId;
        // Linking Facebook to the guest keeps the guest's id, so the email lands under that id,
        // and the kept guest id is cleared.
        Click("FBScript.FBGuestLogin");
        Wait(0.1f);
        Assert.Equal(guestId, UserId);
        Assert.Equal(string.Empty, PlayerPrefsManager.GetGuestUserId());
        Assert.Equal(FacebookManager.Instance.AccessToken, PlayerPrefsManager.GetFBAccessToken());
        Assert.Equal("jane@example.com", Db("users/" + guestId + "/email"));
        Assert.NotNull(Shown("Facebook Menu"));
        Assert.Null(Shown("Guest Menu"));
    }

    [Fact]
    public void Job04_RefreshingTheTokenKeepsTheNewOne()
    {
        Launch(facebookAccount: Account);
        SignInWithFacebook();
        string oldToken = FacebookManager.Instance.AccessToken;
        // Refreshing must give a token different from the old one, kept alike in FacebookManager
        // and PlayerPrefsManager.
        Click("FBScript.RefreshFBAccessToken");
        Wait(0.1f);
        Assert.NotEqual(oldToken, FacebookManager.Instance.AccessToken);
        Assert.Equal(AccessToken.CurrentAccessToken.TokenString, FacebookManager.Instance.AccessToken);
        Assert.Equal(FacebookManager.Instance.AccessToken, PlayerPrefsManager.GetFBAccessToken());
    }

    [Fact]
    public void Job05_ShareSendsTheGamesLinkAndInviteAnAppRequest()
    {
        Launch(facebookAccount: Account);
        SignInWithFacebook();
        // Share and Invite only log what their dialogs would send, followed by the post id and
        // request id they get back.
        Click("FBScript.Share");
        Click("FBScript.Invite");
        Wait(0.1f);
        Assert.Contains("share dialog would post the link http://wordcardgame.example/", Log.ToString());
        Assert.Contains("Shared with post id", Log.ToString());
        Assert.Contains("app request dialog would send", Log.ToString());
        Assert.Contains("Invite sent with request id", Log.ToString());
    }

    [Fact]
    public void Job06_LogoutSignsInANewGuestAndReloadsTheMenu()
    {
        Launch(facebookAccount: Account);
        SignInWithFacebook();
        string facebookUser = UserId;
        // The canvas is held to check that logging out reloads the menu. Once destroyed, the old
        // canvas reads as false.
        GameObject oldMenu = Shown("Main Menu Canvas");
        Click("Logout.UserLogout");
        Wait(0.1f);
        // After logout, no Facebook token is kept anywhere, and a fresh guest id is both the
        // current user and the kept guest id.
        Assert.False(FB.IsLoggedIn);
        Assert.Null(FacebookManager.Instance.AccessToken);
        Assert.Equal(string.Empty, PlayerPrefsManager.GetFBAccessToken());
        Assert.NotEqual(facebookUser, UserId);
        Assert.Equal(UserId, PlayerPrefsManager.GetGuestUserId());
        Assert.False(oldMenu);
        Assert.NotNull(Shown("Guest Menu"));
        Assert.Null(Shown("Facebook Menu"));
    }

    [Fact]
    public void Job07_TheTokenIsSavedAndAMessageIsLoggedWithItsSender()
    {
        Launch();
        // The push token, starting with fcm-, is written to the user record at launch. A push
        // command naming a sender is expected to return null and log that sender.
        Assert.StartsWith("fcm-", (string)Db("users/" + UserId + "/pushNotificationToken"));
        Assert.Null(Player.Execute("push Game Server"));
        Assert.Contains("Received a new message from: Game Server", Log.ToString());
    }

    [Fact]
    public void Job08_EachMenuOpensAndClosesItsPanel()
    {
        Launch();
        foreach (string menu in new[] { "Settings", "Instructions", "PublicGames", "PrivateGames" })
        {
            // Panel names come from menu names: PublicGames gives Public Games Menu, and Settings
            // gives Settings Menu.
            string panel = menu.Replace("Games", " Games") + " Menu";
            Click("MenuManager.Open" + menu + "Menu");
            Wait(0.1f);
            Assert.NotNull(Shown(panel));
            Click("MenuManager.Close" + menu + "Menu");
            Assert.Null(Shown(panel));
        }
        // Closed, the public games menu counts down no more: its hidden buttons' texts can't be found.
        Wait(0.1f);
        Assert.DoesNotContain("Exception", Log.ToString());
        // Once reopened, the public games menu counts down again and its first button shows the
        // time left.
        Click("MenuManager.OpenPublicGamesMenu");
        Wait(0.1f);
        Assert.StartsWith("GAME BEGINS IN ", Text("Lobby 1 Button Text"));
    }

    [Fact]
    public void Job09_SettingsToggleCopyCountAndLink()
    {
        // The seeded counts add up to 30 + 25 = 55, and the line is expected to read 56.
        Launch("{\"multigames\":{\"game3\":{\"playerCount\":30},\"game17\":{\"playerCount\":25}}}");
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("56 players currently playing.", Text("Total Players Text"));
        AudioSource music = Get<AudioSource>("MusicManager");
        // Toggling music changes its button text, the saved setting and playback together, both
        // off and back on.
        Click("SettingsManager.ToggleMusic");
        Assert.Equal("MUSIC OFF", Text("Music Button Text"));
        Assert.False(PlayerPrefsManager.GetMusicSetting());
        Assert.False(music.isPlaying);
        Click("SettingsManager.ToggleMusic");
        Assert.Equal("MUSIC ON", Text("Music Button Text"));
        Assert.True(music.isPlaying);

        AudioSource effect = Get<AudioSource>("Button Sound");
        // With sound off, pressing the effect plays nothing. Once it is on again, the setting is
        // saved as on and the effect plays.
        Click("SettingsManager.ToggleSFX");
        Assert.Equal("SOUND OFF", Text("Sound Button Text"));
        Click("PlaySoundEffect.PlayEffect");
        Assert.False(effect.isPlaying);
        Click("SettingsManager.ToggleSFX");
        Assert.Equal("SOUND ON", Text("Sound Button Text"));
        Assert.True(PlayerPrefsManager.GetSFXSetting());
        Click("PlaySoundEffect.PlayEffect");
        Assert.True(effect.isPlaying);

        // The referral id copied to the clipboard is the user id. The website link is only logged
        // as the address that would open.
        Click("SettingsManager.OnCopyReferralIdPress");
        Assert.Equal(UserId, GUIUtility.systemCopyBuffer);
        Click("SettingsManager.OnClickTingoWebsiteLink");
        Assert.Contains("would open http://wordcardgame.example", Log.ToString());
    }

    [Fact]
    public void Job09_MusicOffAtLaunchPlaysOnceTurnedOn()
    {
        // Launched with music off, nothing plays until the setting is turned on, and then the main
        // menu clip plays.
        Launch(musicOn: false);
        AudioSource music = Get<AudioSource>("MusicManager");
        Assert.False(music.isPlaying);
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("MUSIC OFF", Text("Music Button Text"));
        Click("SettingsManager.ToggleMusic");
        Assert.True(music.isPlaying);
        Assert.Equal("Main Menu Music", music.clip.name);
    }

    [Fact]
    public void Job09_UnderFiftyPlayersTheLineShowsFortyToFortyNine()
    {
        Launch();
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        // With no games seeded, the line is expected to read a number from 40 to 49.
        int shown = int.Parse(Text("Total Players Text").Replace(" players currently playing.", string.Empty));
        Assert.InRange(shown, 40, 49);
    }

    [Fact]
    public void Job10_StatsShowTheRecordAndTheFacebookName()
    {
        Launch(facebookAccount: Account);
        SignInWithFacebook();
        string userId = UserId;
        // Logging out first lets the record be written under the Facebook user's id while signed
        // out, before signing in again.
        Click("Logout.UserLogout");
        Wait(0.1f);
        // The record as an earlier session on another device left it.
        Engine.Invoke(() => Firebase.Database.FirebaseDatabase.DefaultInstance.GetReference("users/" + userId)
            .SetValueAsync(new System.Collections.Generic.Dictionary<string, object> { { "gamesPlayed", 7 }, { "gamesWon", 2 }, { "gamesLost", 5 }, { "roundsWon", 9 }, { "pointsWon", 14 } }));
        // Signing in again returns the same id, so settings show the written record and the
        // account's display name.
        SignInWithFacebook();
        Assert.Equal(userId, UserId);
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("Games Played: 7", Text("Games Played Text"));
        Assert.Equal("Games Won: 2", Text("Games Won Text"));
        Assert.Equal("Games Lost: 5", Text("Games Lost Text"));
        Assert.Equal("Rounds Won: 9", Text("Rounds Won Text"));
        Assert.Equal("Points Earned: 14", Text("Points Earned Text"));
        Assert.Equal("Jane Doe", Text("Player Name Text"));
    }

    [Fact]
    public void Job10_AGuestIsNamedByItsId()
    {
        Launch();
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("Guest " + UserId, Text("Player Name Text"));
    }

    [Fact]
    public void Job11_OneMusicManagerPlaysEachScenesClip()
    {
        Launch();
        // The music source at launch. After the gameplay scene loads, it must still exist, be the
        // only MusicManager and play that scene's clip, then switch back on return.
        AudioSource music = Get<AudioSource>("MusicManager");
        Assert.True(music.isPlaying);
        Assert.True(music.loop);
        Assert.Equal("Main Menu Music", music.clip.name);
        JoinPublicGame();
        Assert.Single(Engine.Roots().SelectMany(r => r.GetComponentsInChildren<MusicManager>()));
        Assert.True(music);
        Assert.Equal("Gameplay Music", music.clip.name);
        Click("TingoLobbyManager.ExitLobby");
        Assert.Equal("Main Menu Music", music.clip.name);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void Job12_LobbiesCountDownAndCloseWhenBegun()
    {
        Launch();
        Click("MenuManager.OpenPublicGamesMenu");
        Wait(1f);
        // These are the seconds left on six lobby buttons one second after opening. The first
        // shows 55 to 59, and each later one shows 58 to 62 seconds more than the one before it.
        int[] seconds = Enumerable.Range(1, 6).Select(i => int.Parse(Text("Lobby " + i + " Button Text").Replace("GAME BEGINS IN ", string.Empty))).ToArray();
        Assert.InRange(seconds[0], 55, 59);
        for (int i = 1; i < 6; i++)
        {
            Assert.InRange(seconds[i] - seconds[i - 1], 58, 62);
        }
        // Waiting one second past the first lobby's time closes that lobby only, while the second
        // stays open.
        Wait(seconds[0] + 1f);
        Assert.Equal("GAME HAS BEGUN", Text("Lobby 1 Button Text"));
        Assert.False(Get<Button>("Lobby 1 Button").interactable);
        Assert.True(Get<Button>("Lobby 2 Button").interactable);
        // Closing the menu stops the countdown, so the second button's text is the same two
        // seconds later.
        Click("PartyPlayManager.ClosePublicLobbyMenu");
        string stopped = Text("Lobby 2 Button Text");
        Wait(2f);
        Assert.Equal(stopped, Text("Lobby 2 Button Text"));
    }

    [Fact]
    public void Job13_JoiningAPublicGameLoadsItsLobby()
    {
        Launch();
        // Joining keeps the game name and the public play type, and loads the gameplay lobby shown
        // under that name.
        string game = JoinPublicGame("c");
        Assert.Equal("02 Gameplay", Engine.ActiveScene.name);
        Assert.Equal(game, PlayerPrefsManager.GetGameName());
        Assert.Equal((int)GamePlayType.Public, PlayerPrefsManager.GetPartyGame());
        Assert.Equal(game, Text("Lobby Name"));
    }

    [Fact]
    public void Job14_CreatingAPrivateGame()
    {
        Launch();
        Click("MenuManager.OpenPrivateGamesMenu");
        Type("party123");
        Click("PartyPlayManager.OnCreatePrivateButtonPress");
        // The create request is checked midway. After 0.02 seconds, the status asks the player to
        // wait and all three buttons are disabled. 0.02 seconds more gives success, re-enables
        // Create and records the game under this host, not in progress.
        Wait(0.02f);
        Assert.Equal("Attempting to create game. Please wait...", Text("Party Status Text"));
        Assert.False(Get<Button>("Create Button").interactable);
        Assert.False(Get<Button>("Join Button").interactable);
        Assert.False(Get<Button>("Back Button").interactable);
        Wait(0.02f);
        Assert.Equal("Your game was created successfully.", Text("Party Status Text"));
        Assert.True(Get<Button>("Create Button").interactable);
        Assert.Equal(UserId, Db("partyPlay/party123/hostId"));
        Assert.Equal(0L, Db("partyPlay/party123/gameInProgress"));

        // A second create with the same code is refused, and Create is enabled again.
        Click("PartyPlayManager.OnCreatePrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("That private code already exists.", Text("Party Status Text"));
        Assert.True(Get<Button>("Create Button").interactable);
    }

    [Fact]
    public void Job15_JoiningAPrivateGame()
    {
        // Seeds a private game already in progress with three players, so that joining it is
        // refused.
        Launch("{\"partyPlay\":{\"playing1\":{\"hostId\":\"someone\",\"gameInProgress\":1,\"playerCount\":3}}}");
        Click("MenuManager.OpenPrivateGamesMenu");
        Type("nosuchgame");
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("Couldn't find private game with that code.", Text("Party Status Text"));
        Type("playing1");
        Click("PartyPlayManager.OnJoinPrivateButtonPress");
        Wait(0.1f);
        Assert.Equal("That game is currently being played.", Text("Party Status Text"));
        Assert.Equal("01 Main Menu", Engine.ActiveScene.name);

        // Hosting a new code instead loads the gameplay scene, keeping that code and the private
        // play type.
        Click("MenuManager.ClosePrivateGamesMenu");
        HostPrivateGame("party123");
        Assert.Equal("02 Gameplay", Engine.ActiveScene.name);
        Assert.Equal("party123", PlayerPrefsManager.GetGameName());
        Assert.Equal((int)GamePlayType.Private, PlayerPrefsManager.GetPartyGame());
    }

    [Fact]
    public void Job16_TheStoreAnswersUnpaidAndOnlyACompletedPurchaseRemovesAds()
    {
        Launch();
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("Remove Ads\n $1.99", Text("Remove Ads Button Text"));
        // Buying ends in failure and restoring is refused, so the button text and the removed-ads
        // value stay as they were.
        Click("Purchaser.BuyNoAds");
        Click("Purchaser.RestorePurchases");
        Wait(0.1f);
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'tingo_remove_ads'", Log.ToString());
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform.", Log.ToString());
        Assert.Equal("Remove Ads\n $1.99", Text("Remove Ads Button Text"));
        Assert.Equal(0, Manager.GetRemovedAds());

        // The store used here never completes a purchase, so the test builds the no-ads product
        // and hands it to ProcessPurchase itself.
        Purchaser purchaser = Get<Purchaser>("Settings Menu");
        Product product = new Product(new ProductDefinition(Purchaser.PRODUCT_NOADS, ProductType.NonConsumable), true);
        Engine.Invoke(() => purchaser.ProcessPurchase(new PurchaseEventArgs(product)));
        // Right after the purchase, the button reads Remove Ads Purchased on one line, and
        // removedAds is 1 in the user record.
        Assert.Equal("Remove Ads Purchased", Text("Remove Ads Button Text"));
        Assert.Equal(1L, Db("users/" + UserId + "/removedAds"));

        // After a trip through the gameplay scene and back, the settings menu is shown again. Its
        // text now breaks before Purchased and the button is disabled.
        JoinPublicGame();
        Click("TingoLobbyManager.ExitLobby");
        Click("MenuManager.OpenSettingsMenu");
        Wait(0.1f);
        Assert.Equal("Remove Ads\nPurchased", Text("Remove Ads Button Text"));
        Assert.False(Get<Button>("Remove Ads Button").interactable);
    }
}
