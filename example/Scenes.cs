/*
 * Builds the main menu and gameplay scenes in code and registers each with Engine under its name
 * and build index, so loading a scene by name runs its builder. Each builder first calls
 * MakeManagers, then creates GameObjects through Make, Label and MakeButton and hands them to the
 * scripts: public fields directly, private ones through Set. A script added to an active object
 * runs its Awake inside AddComponent, before Set fills its fields. Only its Start and later calls
 * can rely on those fields.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The build's two scenes, made as the Unity editor would load them: the objects and components
/// that the scripts look up, with every serialized field set as the Inspector holds it. Panels
/// that start hidden start inactive. The tests load these same scenes.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These names are the keys given to Engine.RegisterScene, and FirebaseManager reloads the menu
    /// by the same literal string, so both must change together.
    /// </summary>
    public const string MainMenu = "01 Main Menu";
    public const string Gameplay = "02 Gameplay";

    public static void Register()
    {
        // The second argument is the build index: the main menu is 1 and gameplay 2, matching the
        // positions of their clips in the levelMusicChangeArray built below.
        Engine.RegisterScene(MainMenu, 1, BuildMainMenu);
        Engine.RegisterScene(Gameplay, 2, BuildGameplay);
    }

    /// <summary>
    /// Parents before setting the active flag. SetParent with false keeps the local position,
    /// rotation and scale rather than the world ones. An object made active under an inactive
    /// parent stays hidden until that parent is switched on, as Profile Picture under Facebook Menu
    /// does.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, GameObject parent, string text = "")
    {
        // Each label gets a new active child object of its own, and an empty text leaves it blank
        // for a script to fill.
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button MakeButton(string name, GameObject parent, string label, bool active = true)
    {
        // The button's text sits on a child named after the button plus " Text", so it is reached
        // with GetComponentInChildren, not GetComponent.
        GameObject go = Make(name, parent, active);
        Label(name + " Text", go, label);
        return go.AddComponent<Button>();
    }

    /// <summary>What the Inspector does: sets a serialized field, private ones included.</summary>
    static void Set(object component, string field, object value)
    {
        // A name that matches no field makes GetField return null and SetValue throw, so each name
        // must be spelled exactly as the script declares it. A value the field's type cannot hold
        // also throws.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
    }

    static AudioClip Clip(string name, float seconds)
    {
        // AudioClip.Create takes a length in samples: at 44100 per second on one channel, 0.2
        // seconds gives 8820 samples and 120 seconds gives 5292000. No sample data is written into
        // the clip.
        return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
    }

    /// <summary>The managers that every scene holds; where one is kept from an earlier scene, the copy destroys itself.</summary>
    static void MakeManagers()
    {
        // Runs first in each builder, so the managers have finished Awake before any scene script
        // is added. LevelManager keeps no single instance in its shown code, so every scene gets a
        // new one.
        Make("FirebaseManager").AddComponent<FirebaseManager>();
        Make("FacebookManager").AddComponent<FacebookManager>();
        Make("LevelManager").AddComponent<LevelManager>();
        GameObject music = Make("MusicManager");
        music.AddComponent<AudioSource>();
        AudioClip menuMusic = Clip("Main Menu Music", 120f);
        // One clip per build index; the build starts at the main menu, so index 0 holds its clip.
        music.AddComponent<MusicManager>().levelMusicChangeArray = new[] { menuMusic, menuMusic, Clip("Gameplay Music", 120f) };
    }

    static void BuildMainMenu()
    {
        MakeManagers();
        GameObject canvas = Make("Main Menu Canvas");
        Label("Public Games Button", canvas, "PUBLIC GAMES");
        Label("Private Games Button", canvas, "PRIVATE GAMES");
        Label("Settings Button", canvas, "SETTINGS");
        Label("Instructions Button", canvas, "HOW TO PLAY");

        // The guest menu starts visible and the Facebook menu hidden, so the scene opens on the
        // guest view; the loading and error panels also start hidden.
        GameObject guestMenu = Make("Guest Menu", canvas);
        Label("Guest Login Button", guestMenu, "CONNECT WITH FACEBOOK");
        GameObject facebookMenu = Make("Facebook Menu", canvas, false);
        Label("Logout Button", facebookMenu, "LOG OUT");
        Label("Share Button", facebookMenu, "SHARE");
        Label("Invite Button", facebookMenu, "INVITE FRIENDS");
        GameObject profilePic = Make("Profile Picture", facebookMenu);
        profilePic.AddComponent<Image>();
        GameObject loadingPanel = Make("Loading Panel", canvas, false);
        Label("Loading Text", loadingPanel, "Loading...");
        GameObject errorPanel = Make("Error Panel", canvas, false);
        Text errorText = Label("Error Text", errorPanel);
        // The canvas is active, so any Awake FBScript has runs here, before the fields below are
        // assigned.
        FBScript fbScript = canvas.AddComponent<FBScript>();
        fbScript.GuestLoggedIn = guestMenu;
        fbScript.FBLoggedIn = facebookMenu;
        fbScript.FBProfilePic = profilePic;
        Set(fbScript, "loadingPanel", loadingPanel);
        Set(fbScript, "errorPanel", errorPanel);
        Set(fbScript, "errorText", errorText);
        canvas.AddComponent<Logout>();

        // SettingsManager, StatsManager and NoAdsUnlockManager read the signed-in player in Start,
        // so they sit on the settings panel, which opens after sign-in.
        GameObject settingsMenu = Make("Settings Menu", canvas, false);
        // Settings Menu is inactive, so Unity holds back these scripts' Awake and Start until the
        // panel opens, by which time every field below is filled.
        SettingsManager settings = settingsMenu.AddComponent<SettingsManager>();
        Set(settings, "musicText", Label("Music Button Text", settingsMenu));
        Set(settings, "sfxText", Label("Sound Button Text", settingsMenu));
        Set(settings, "referralValueText", Label("Referral Id Text", settingsMenu));
        Set(settings, "totalPlayersText", Label("Total Players Text", settingsMenu));
        StatsManager stats = settingsMenu.AddComponent<StatsManager>();
        Set(stats, "playerNameText", Label("Player Name Text", settingsMenu));
        Set(stats, "gamesPlayedText", Label("Games Played Text", settingsMenu));
        Set(stats, "gamesWonText", Label("Games Won Text", settingsMenu));
        Set(stats, "gamesLostText", Label("Games Lost Text", settingsMenu));
        Set(stats, "roundsWonText", Label("Rounds Won Text", settingsMenu));
        Set(stats, "pointsEarnedText", Label("Points Earned Text", settingsMenu));
        Button removeAdsButton = MakeButton("Remove Ads Button", settingsMenu, string.Empty);
        NoAdsUnlockManager noAds = settingsMenu.AddComponent<NoAdsUnlockManager>();
        // The true argument lets the lookup reach the label although Settings Menu is inactive;
        // without it a hierarchy that is inactive yields null.
        Set(noAds, "removeAdsText", removeAdsButton.GetComponentInChildren<Text>(true));
        Set(noAds, "purchaseButton", removeAdsButton.gameObject);
        Purchaser purchaser = settingsMenu.AddComponent<Purchaser>();
        // Made inactive, so this button stays hidden even after the settings panel opens, unless a
        // script switches it on.
        Set(purchaser, "restorePurchaseButton", MakeButton("Restore Purchases Button", settingsMenu, "RESTORE PURCHASES", false).gameObject);

        GameObject instructionsMenu = Make("Instructions Menu", canvas, false);
        Label("Instructions Text", instructionsMenu, "Type the words on your card as they are called. Fill a row, column or diagonal before the others: the fastest half go through to the next round.");

        GameObject publicMenu = Make("Public Games Menu", canvas, false);
        GameObject privateMenu = Make("Private Games Menu", canvas, false);
        // PartyPlayManager sits on an active root object of its own, so it wakes at once although
        // both games menus start hidden.
        PartyPlayManager partyPlay = Make("PartyPlayManager").AddComponent<PartyPlayManager>();
        for (int i = 1; i <= 6; i++)
        {
            // Builds the field names lobby1Button to lobby6Button: for i = 3 it sets lobby3Button
            // to the button on "Lobby 3 Button", whose label starts empty.
            Set(partyPlay, "lobby" + i + "Button", MakeButton("Lobby " + i + " Button", publicMenu, string.Empty));
        }
        Set(partyPlay, "privateInput", Make("Private Code Input", privateMenu).AddComponent<InputField>());
        GameObject partyStatus = Make("Party Status", privateMenu);
        Label("Party Status Text", partyStatus);
        // The field gets the container GameObject, not the Text below it.
        Set(partyPlay, "partyStatus", partyStatus);
        Set(partyPlay, "createButton", MakeButton("Create Button", privateMenu, "CREATE"));
        Set(partyPlay, "joinButton", MakeButton("Join Button", privateMenu, "JOIN"));
        Set(partyPlay, "backButton", MakeButton("Back Button", privateMenu, "BACK"));

        MenuManager menus = canvas.AddComponent<MenuManager>();
        Set(menus, "settingsMenu", settingsMenu);
        Set(menus, "instructionsMenu", instructionsMenu);
        Set(menus, "publicMenu", publicMenu);
        Set(menus, "privateMenu", privateMenu);

        Make("Notifications").AddComponent<FirebaseNotificationController>();
        GameObject buttonSound = Make("Button Sound");
        buttonSound.AddComponent<AudioSource>().clip = Clip("Click", 0.2f);
        buttonSound.AddComponent<PlaySoundEffect>();
    }

    static void BuildGameplay()
    {
        MakeManagers();
        // The lobby manager is added to an active object before any canvas exists, so any Awake it
        // has runs first; all its fields are set afterwards through Set.
        TingoLobbyManager lobby = Make("Lobby Manager").AddComponent<TingoLobbyManager>();

        GameObject lobbyCanvas = Make("Lobby Canvas");
        Set(lobby, "lobbyCanvas", lobbyCanvas);
        Set(lobby, "lobbyCountDownText", Label("Lobby Countdown", lobbyCanvas));
        Set(lobby, "playerCountText", Label("Player Count", lobbyCanvas));
        GameObject lobbyNameButton = Make("Lobby Name Button", lobbyCanvas);
        lobbyNameButton.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
        Text lobbyName = Label("Lobby Name", lobbyNameButton);
        lobbyName.color = new Color(1f, 1f, 1f, 0.5f);
        Set(lobby, "lobbyNameButton", lobbyNameButton);
        Set(lobby, "lobbyNameText", lobbyName);
        GameObject spectatorButton = Make("Spectator Button", lobbyCanvas);
        spectatorButton.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0.5f);
        Set(lobby, "spectatorButton", spectatorButton);
        Set(lobby, "specatorButtonText", Label("Spectator Button Text", spectatorButton, "ENABLE SPECTATOR MODE"));
        // Made inactive, so the host start button shows only once a script switches it on.
        Set(lobby, "hostStartButtonObject", MakeButton("Host Start Button", lobbyCanvas, "START COUNTDOWN", false).gameObject);
        Set(lobby, "practiceContainer", Make("Practice", lobbyCanvas));
        Label("Exit Lobby Button", lobbyCanvas, "EXIT");

        // The card sits on the level canvas under the lobby, so it shows round one's words while
        // the lobby counts down.
        GameObject levelCanvas = Make("Level Canvas");
        Set(lobby, "levelCanvas", levelCanvas);
        GameObject levelStart = Make("Level Start Countdown", levelCanvas);
        Set(lobby, "levelStartCountDownContainer", levelStart);
        Set(lobby, "levelStartCountDownText", Label("Level Start Countdown Text", levelStart));
        GameObject countDown = Make("Countdown", levelCanvas);
        // The Animator goes on the number label itself, while the AudioSource sits on the
        // Countdown object above it; the 3-second beep is 132300 samples.
        Label("Countdown Number", countDown).gameObject.AddComponent<Animator>();
        countDown.AddComponent<AudioSource>().clip = Clip("Countdown Beep", 3f);
        Set(lobby, "countDownObject", countDown);
        Set(lobby, "levelCountDownText", Label("Round Timer", levelCanvas));
        Set(lobby, "levelRoundNumberText", Label("Round Number", levelCanvas));
        GameObject card = Make("Card", levelCanvas);
        // Makes Square 1 to Square 25 as labels directly under Card, each with its own Animator;
        // only Card itself is handed to CardManager below.
        for (int i = 1; i <= 25; i++)
        {
            Label("Square " + i, card).gameObject.AddComponent<Animator>();
        }
        InputField wordInput = Make("Word Input", levelCanvas).AddComponent<InputField>();
        GameObject levelComplete = Make("Level Complete Panel", levelCanvas, false);
        Label("Level Complete Text", levelComplete, "BINGO!");
        Set(lobby, "levelCompletePanel", levelComplete);

        // A root object made inactive, so everything on it, the continue button included, stays
        // hidden until the canvas is switched on.
        GameObject statsCanvas = Make("Stats Canvas", null, false);
        Set(lobby, "statsCanvas", statsCanvas);
        Set(lobby, "statsCountDownText", Label("Stats Countdown", statsCanvas));
        Set(lobby, "statsRoundTimeText", Label("Round Time", statsCanvas));
        Set(lobby, "statsRoundResultsText", Label("Round Results", statsCanvas));
        Set(lobby, "statsRoundNumberText", Label("Stats Round Number", statsCanvas));
        Set(lobby, "advancementText", Label("Advancement", statsCanvas));
        Set(lobby, "continueButton", MakeButton("Continue Button", statsCanvas, "CONTINUE").gameObject);

        // TingoLobbyManager collects the winner fields in Start, which finds active objects
        // only, so the results board stays active; its fields are empty until results arrive.
        GameObject board = Make("Results Board");
        GameObject names = Make("Winner Names", board);
        GameObject times = Make("Winner Times", board);
        // Index i - 1 holds the cut-off after i winners, so cutoffs[0] reads "---- cut-off after 1
        // ----" and cutoffs[9] the one after 10.
        GameObject[] cutoffs = new GameObject[10];
        for (int i = 1; i <= 10; i++)
        {
            Label("Winner Name " + i, names);
            Label("Winner Time " + i, times);
            cutoffs[i - 1] = Label("Round Cutoff " + i, board, "---- cut-off after " + i + " ----").gameObject;
            // Label has no active flag, so each cut-off is switched off just after it is made.
            cutoffs[i - 1].SetActive(false);
        }
        Set(lobby, "winnerNamesParent", names);
        Set(lobby, "winnerTimesParent", times);
        Set(lobby, "roundCutoffs", cutoffs);

        // These three managers come last, after everything they are handed exists; each gets its
        // one field through Set right after AddComponent.
        Set(Make("Card Manager").AddComponent<CardManager>(), "card", card);
        Make("Win Manager").AddComponent<WinManager>();
        Set(Make("Text Input Manager").AddComponent<TextInputManager>(), "inputField", wordInput);
    }
}
