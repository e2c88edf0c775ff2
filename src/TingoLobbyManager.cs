/*
 * Runs one client through a timed, round-based multiplayer bingo word game stored in Firebase
 * Realtime Database, under multigames/<gameName> for public games or partyPlay/<gameName> for
 * party games. Start resolves the player's name and the sibling managers, then subscribes to the
 * game. Update is a per-frame state machine over LOBBY_STATE that counts down the shared
 * remainingTime field, which each transition method resets to its own duration. Database callbacks
 * run on the main thread through ContinueWithOnMainThread and write the same fields Update reads
 * (roundStartPlayerCount, playerRank, hasGotPlayerRank, currentState). After each round,
 * everyone's times are read in order to decide who advances, who wins and who is out.
 */
using Firebase.Database;
using Firebase.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Unity;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Advertisements;

/// <summary>
/// Needs CardManager, FirebaseManager, LevelManager, TextInputManager and WinManager in the scene;
/// Start logs an error for each one it cannot find, and later calls on a missing one would fail.
/// </summary>
public class TingoLobbyManager : MonoBehaviour
{
  /// <summary>
  /// Normal flow is LOBBY, PRECOUNTDOWN, INROUND, WAITFORRESULTS, AFTERROUND, then back to
  /// PRECOUNTDOWN through StartNextRound, or on to GAMEOVER. LOBBY is the first member, so
  /// currentState starts there without being assigned.
  /// </summary>
  enum LOBBY_STATE { LOBBY, PRECOUNTDOWN, INROUND, WAITFORRESULTS, AFTERROUND, GAMEOVER }

  /// <summary>
  /// Left at NONE until FetchPlayerTimesFromDB decides the round; the end screens choose their
  /// message from it.
  /// </summary>
  enum ADVANCEMENT_STATUS { NONE, WON, ADVANCED, LOST }

  private LOBBY_STATE currentState;

  private ADVANCEMENT_STATUS playerAdvancementStatus;

  /// <summary>
  /// Spectators write no time entry, are not counted in playerCount, and are advanced automatically
  /// each round with rank 1.
  /// </summary>
  private bool spectatorMode;

  /// <summary>
  /// The inspector value is overwritten in Start from PlayerPrefsManager; every database path picks
  /// the multigames or partyPlay root from it.
  /// </summary>
  [SerializeField] private bool isPublicGame = true;

  [SerializeField] private GameObject lobbyCanvas;

  [SerializeField] private Text lobbyCountDownText;

  [SerializeField] private GameObject lobbyNameButton;

  [SerializeField] private Text lobbyNameText;

  [SerializeField] private GameObject spectatorButton;

  [SerializeField] private GameObject hostStartButtonObject;

  [SerializeField] private Text playerCountText;

  [SerializeField] private Text specatorButtonText;

  [SerializeField] private GameObject levelCanvas;

  [SerializeField] private GameObject levelStartCountDownContainer;

  [SerializeField] private GameObject practiceContainer;

  [SerializeField] private Text levelStartCountDownText;

  [SerializeField] private GameObject countDownObject;

  [SerializeField] private Text levelCountDownText;

  [SerializeField] private Text levelRoundNumberText;

  [SerializeField] private GameObject levelCompletePanel;

  [SerializeField] private GameObject statsCanvas;

  [SerializeField] private Text statsCountDownText;

  [SerializeField] private Text statsRoundTimeText;

  [SerializeField] private Text statsRoundResultsText;

  [SerializeField] private Text statsRoundNumberText;

  [SerializeField] private Text advancementText;

  [SerializeField] private GameObject continueButton;

  [SerializeField] private GameObject winnerNamesParent;

  [SerializeField] private GameObject winnerTimesParent;

  /// <summary>
  /// Indexed 0 to 9. AFTERROUND shows the marker at index ceil(players / 2) - 1, capped at 9, and
  /// StartNextRound hides the first ten, so the array needs at least ten entries.
  /// </summary>
  [SerializeField] private GameObject[] roundCutoffs;

  private CardManager cardManager;

  private FirebaseManager firebaseManager;

  private LevelManager levelManager;

  private TextInputManager textInputManager;

  private WinManager winManager;

  /// <summary>
  /// Sanitized in Start and then used as this player's key under playerTimes/&lt;round&gt;; the
  /// results loop finds this player by comparing keys to it.
  /// </summary>
  public string playerName;

  private string playerUserId;

  private bool isHost;

  private DatabaseReference mDatabaseRef;

  /// <summary>
  /// Whole seconds since the Unix epoch, compared with the current UTC time to get the lobby
  /// countdown.
  /// </summary>
  private int gameStartTime;

  /// <summary>
  /// Makes sure only the first playerCount notification adds this client to the count and writes
  /// its first placeholder time.
  /// </summary>
  private bool hasIncrementedPlayerCount;

  /// <summary>
  /// Number of entries under playerTimes/&lt;round&gt; when the round ends, placeholder "DNF"
  /// entries included; it sets the advancement cutoff and whether the round was the final one.
  /// </summary>
  private int roundStartPlayerCount;

  /// <summary>
  /// Latest playerCount from the database listener; it is shown in the lobby and sets the winner's
  /// bonus points.
  /// </summary>
  private int initialPlayerCount;

  /// <summary>
  /// Starts at one day in seconds, so the lobby countdown cannot reach zero before the database
  /// supplies a start time; in party mode any value above 30 also selects the waiting message.
  /// </summary>
  private float remainingTime = 86400f;

  private string gameName;

  /// <summary>
  /// Seconds this player took to finish the round, rounded to two places; zero means the player did
  /// not finish, and StartNextRound resets it.
  /// </summary>
  private float roundTime;

  private int playerRank;

  /// <summary>
  /// Adds up across rounds and is sent with every leaderboard update.
  /// </summary>
  private int pointsEarned;

  /// <summary>
  /// Set only when this player wins the final round; ExitGame then resets a party lobby instead of
  /// going to the ad path.
  /// </summary>
  private bool isGameWinner;

  private Text countDownText;

  private Animator countDownAnimator;

  private AudioSource countDownAudio;

  private Text[] winnerNamesTextFields;

  private Text[] winnerTimesTextFields;

  /// <summary>
  /// Holds the round just scored once UpdateRoundNumberWord has moved roundNumber ahead; it is used
  /// for display, points and the leaderboard rounds value.
  /// </summary>
  private int lastRoundNumber = 1;

  private int roundNumber = 1;

  /// <summary>
  /// Key segment for the current round under playerTimes, kept in step with roundNumber by
  /// UpdateRoundNumberWord.
  /// </summary>
  private string roundNumberWord = "one";

  /// <summary>
  /// Set when the results arrive and a playing (non-spectator) player has no finish time;
  /// AFTERROUND then ends the game for them.
  /// </summary>
  private bool didNotBingo;

  /// <summary>
  /// Index 0 guards "5" and index 4 guards "1", so each number is shown once even though Update
  /// runs every frame; INROUND replaces the array to rearm it for the next round.
  /// </summary>
  private bool[] hasDisplayedCountdownNumber = new bool[5];

  /// <summary>
  /// Names and times of the first ten entries in result order, shown on the stats screen;
  /// StartNextRound clears them.
  /// </summary>
  private string[] winnersKeys = new string[10];

  private string[] winnersValues = new string[10];

  /// <summary>
  /// Stops one leave from decrementing playerCount twice; OnToggleSpectatorModePress clears it when
  /// the player goes back to play mode.
  /// </summary>
  private bool hasDecrementedPlayerCount;

  private bool hasSetGameOverSettings;

  private bool hasSetAfterRoundSettings;

  /// <summary>
  /// Cleared when a round ends and set by FetchPlayerTimesFromDB; until then AFTERROUND shows
  /// nothing and its countdown does not run.
  /// </summary>
  private bool hasGotPlayerRank;

  /// <summary>
  /// One list per round, filled once by the matching GetRoundNWords and handed to CardManager with
  /// its round number.
  /// </summary>
  private List<string> round1Words = new List<string>();

  private List<string> round2Words = new List<string>();

  private List<string> round3Words = new List<string>();

  private List<string> round4Words = new List<string>();

  private List<string> round5Words = new List<string>();

  private List<string> round6Words = new List<string>();

  private List<string> round7Words = new List<string>();

  private List<string> round8Words = new List<string>();

  private List<string> round9Words = new List<string>();

  private List<string> round10Words = new List<string>();

  private List<string> round11Words = new List<string>();

  private List<string> round12Words = new List<string>();

  private List<string> round13Words = new List<string>();

  private List<string> round14Words = new List<string>();

  private List<string> round15Words = new List<string>();

  private List<string> round16Words = new List<string>();

  private List<string> round17Words = new List<string>();

  private List<string> round18Words = new List<string>();

  private List<string> round19Words = new List<string>();

  private List<string> round20Words = new List<string>();

  private List<string> round21Words = new List<string>();

  private List<string> round22Words = new List<string>();

  private List<string> round23Words = new List<string>();

  private List<string> round24Words = new List<string>();

  private List<string> round25Words = new List<string>();

  private void Start()
  {
    hasIncrementedPlayerCount = false;
    // Root reference used for all writes made through Child paths; reads build their paths as
    // strings instead.
    mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;
    firebaseManager = FindObjectOfType<FirebaseManager>();
    if (firebaseManager) {
      playerUserId = firebaseManager.GetUserId();
      playerName = firebaseManager.GetDisplayName();
      // Fallback order: stored display name, then first and last name from
      // FacebookManager.Instance, then "Guest " plus the user id. With both names empty the join
      // gives " ", which the Trim check catches, so the guest name is used.
      if (playerName == null || playerName == string.Empty) {
        if (FacebookManager.Instance != null) {
          playerName = FacebookManager.Instance.FirstName + " " + FacebookManager.Instance.LastName;
        }
        if (playerName == null || playerName.Trim().Length == 0) {
          playerName = "Guest " + playerUserId;
        }
        // Saves the chosen name back, so the next session finds a stored display name and skips
        // the fallbacks.
        firebaseManager.UpdateDisplayName(playerName);
      }
      // The name is this player's key under playerTimes, where the database forbids these characters.
      playerName = System.Text.RegularExpressions.Regex.Replace(playerName, "[.#$\\[\\]/]", "_");
    } else {
      Debug.LogError(this.gameObject + " couldn't find FirebaseManager");
    }
    cardManager = FindObjectOfType<CardManager>();
    if (!cardManager) {
      Debug.LogError(this.gameObject + " couldn't find CardManager");
    }
    levelManager = FindObjectOfType<LevelManager>();
    if (!levelManager) {
      Debug.LogError(this.gameObject + " couldn't find LeveleManager");
    }
    textInputManager = FindObjectOfType<TextInputManager>();
    if (!textInputManager) {
      Debug.LogError(this.gameObject + " couldn't find TextInputManager");
    }
    winManager = FindObjectOfType<WinManager>();
    if (!winManager) {
      Debug.LogError(this.gameObject + " couldn't find WinManager");
    }
    // The loops in Update and StartNextRound index slots 0 to 9, so each parent must hold at least
    // ten Text components.
    winnerNamesTextFields = winnerNamesParent.GetComponentsInChildren<Text>();
    winnerTimesTextFields = winnerTimesParent.GetComponentsInChildren<Text>();
    countDownText = countDownObject.GetComponentInChildren<Text>();
    countDownAnimator = countDownObject.GetComponentInChildren<Animator>();
    countDownAudio = countDownObject.GetComponentInChildren<AudioSource>();
    gameName = PlayerPrefsManager.GetGameName();
    // Overrides the serialized isPublicGame, so the mode always comes from player prefs.
    isPublicGame = PlayerPrefsManager.GetPartyGame() == (int)GamePlayType.Public;
    if (isPublicGame) {
      // Public games start from a fixed server start time; party games wait for the host to press
      // start.
      SubscribeToOpenGame();
    } else {
      SubscribeToPartyPlayGame();
    }
  }

  private void Update()
  {
    if (currentState == LOBBY_STATE.LOBBY) {
      // Time.deltaTime counts the lobby timer down in real seconds, one frame at a time.
      remainingTime -= Time.deltaTime;
      if (!isPublicGame) {
        // Above 30 seconds the host has not started the party countdown yet, because
        // HandleGameStartIn30ValueChanged is what sets exactly 30.
        if (remainingTime > 30f) {
          lobbyCountDownText.text = isHost ? "Start a 30 second countdown by pressing the button below when ready." : "Waiting for host to start the countdown...";
          playerCountText.text = initialPlayerCount + " players";
        } else {
          lobbyCountDownText.text = "Game begins in " + Mathf.FloorToInt(remainingTime);
          playerCountText.text = initialPlayerCount + " players";
          lobbyNameText.text = gameName;
        }
      } else {
        lobbyCountDownText.text = "Game begins in " + Mathf.FloorToInt(remainingTime);
        playerCountText.text = initialPlayerCount + " players";
        lobbyNameText.text = gameName;
      }
      // Reaching zero in either mode moves straight to the five-second get-ready countdown.
      if (remainingTime <= 0f) {
        StartPreCountDown();
      }
    } else if (currentState == LOBBY_STATE.PRECOUNTDOWN) {
      remainingTime -= Time.deltaTime;
      levelCountDownText.text = String.Empty + Mathf.FloorToInt(remainingTime);
      levelStartCountDownText.text = "Get Ready! Round starts in " + Mathf.FloorToInt(remainingTime);
      levelRoundNumberText.text = roundNumber.ToString();
      // Each threshold fires once per round through its flag. At 60 frames per second
      // remainingTime crosses 3.0 during a single frame, so "3" and its sound play once rather
      // than on every later frame.
      if (remainingTime <= 5f && !hasDisplayedCountdownNumber[0]) {
        hasDisplayedCountdownNumber[0] = true;
        countDownText.text = "5";
        countDownAnimator.SetTrigger("animateCountDown");
      }
      if (remainingTime <= 4f && !hasDisplayedCountdownNumber[1]) {
        hasDisplayedCountdownNumber[1] = true;
        countDownText.text = "4";
        countDownAnimator.SetTrigger("animateCountDown");
      }
      if (remainingTime <= 3f && !hasDisplayedCountdownNumber[2]) {
        hasDisplayedCountdownNumber[2] = true;
        countDownText.text = "3";
        countDownAnimator.SetTrigger("animateCountDown");
        // Only the "3" step plays the countdown sound, and only when the SFX setting is on.
        if (PlayerPrefsManager.GetSFXSetting()) {
          countDownAudio.Play();
        }
      }
      if (remainingTime <= 2f && !hasDisplayedCountdownNumber[3]) {
        hasDisplayedCountdownNumber[3] = true;
        countDownText.text = "2";
        countDownAnimator.SetTrigger("animateCountDown");
      }
      if (remainingTime <= 1f && !hasDisplayedCountdownNumber[4]) {
        hasDisplayedCountdownNumber[4] = true;
        countDownText.text = "1";
        countDownAnimator.SetTrigger("animateCountDown");
      }
      // StartRound changes the state in the same frame, so "GO" and the round start happen only
      // once.
      if (remainingTime <= 0f) {
        countDownText.text = "GO";
        countDownAnimator.SetTrigger("animateCountDown");
        StartRound();
      }
    } else if (currentState == LOBBY_STATE.INROUND) {
      remainingTime -= Time.deltaTime;
      // Shows the whole seconds left of the twenty-second round.
      levelCountDownText.text = String.Empty + Mathf.FloorToInt(remainingTime);
      if (remainingTime <= 0f) {
        countDownText.text = String.Empty;
        // Rearms the five countdown flags and clears the previous rank before EndRound, so
        // AFTERROUND waits for this round's results.
        hasDisplayedCountdownNumber = new bool[5];
        hasGotPlayerRank = false;
        EndRound();
      }
    } else if (currentState == LOBBY_STATE.WAITFORRESULTS) {
      remainingTime -= Time.deltaTime;
      // Spectators see only the fetching message on the countdown line; players see it in all
      // three fields.
      if (spectatorMode) {
        statsCountDownText.text = "Fetching round results...";
        statsRoundResultsText.text = String.Empty;
        advancementText.text = String.Empty;
      } else {
        statsCountDownText.text = "Fetching round results...";
        statsRoundResultsText.text = "Fetching round results...";
        advancementText.text = "Fetching round results...";
      }
      // The times are read only once, when the eight seconds set in EndRound run out;
      // remainingTime is then set to the 15-second gap before the next round.
      if (remainingTime <= 0f) {
        FetchPlayerTimesFromDB();
        hasSetAfterRoundSettings = false;
        currentState = LOBBY_STATE.AFTERROUND;
        remainingTime = 15f;
      }
    } else if (currentState == LOBBY_STATE.AFTERROUND) {
      // Half the starting players, rounded up, advance. With 7 players the cutoff is 4 and marker
      // index 3 is shown; with 25 the cutoff is 13 and the marker is capped at index 9; with 0
      // players no marker is shown. This runs every frame while in AFTERROUND.
      int advancingPlayerCount = (int)Math.Ceiling(roundStartPlayerCount / 2f);
      if (advancingPlayerCount < 10) {
        if (advancingPlayerCount > 0) {
          roundCutoffs[advancingPlayerCount - 1].SetActive(true);
        }
      } else {
        roundCutoffs[9].SetActive(true);
      }
      // A playing user with no finish time loses at once: the leaderboard gets the loss form of
      // the call, and the state goes to GAMEOVER without waiting for a countdown.
      if (didNotBingo && !spectatorMode) {
        statsCountDownText.text = string.Empty;
        statsRoundTimeText.gameObject.SetActive(false);
        statsRoundResultsText.gameObject.SetActive(false);
        advancementText.text = "You did not finish a bingo. You lost.";
        firebaseManager.UpdateLeaderBoardRecord(playerName, 0, 1, lastRoundNumber - 1, pointsEarned);
        currentState = LOBBY_STATE.GAMEOVER;
      } else if (hasGotPlayerRank) {
        remainingTime -= Time.deltaTime;
        statsCountDownText.text = "Next round starts in " + Mathf.FloorToInt(remainingTime);
        // The text and the top-ten table are filled on the first qualifying frame only; later
        // frames just update the countdown.
        if (!hasSetAfterRoundSettings) {
          hasSetAfterRoundSettings = true;
          statsRoundNumberText.text = lastRoundNumber.ToString();
          statsRoundResultsText.text = "You ranked " + playerRank + " out of " + roundStartPlayerCount;
          if (spectatorMode) {
            statsRoundTimeText.text = "Spectator Mode.";
            statsRoundResultsText.text = string.Empty;
            advancementText.text = string.Empty;
          } else {
            // The messages cover WON and ADVANCED; any other status is logged as an error.
            switch (playerAdvancementStatus) {
              case ADVANCEMENT_STATUS.WON:
                advancementText.text = "Congrats. You won " + pointsEarned + " points!";
                break;
              case ADVANCEMENT_STATUS.ADVANCED:
                advancementText.text = "Congrats. You made it to the next round.";
                break;
              default:
                Debug.LogError("DID NOT ADVANCE OR WIN");
                break;
            }
          }
          // Copies the top ten captured by FetchPlayerTimesFromDB into the display slots; slots
          // for missing ranks keep their previous text.
          for (int i = 0; i < 10; i++) {
            winnerNamesTextFields[i].text = winnersKeys[i];
            winnerTimesTextFields[i].text = winnersValues[i];
          }
        }
        if (remainingTime <= 0f) {
          StartNextRound();
        }
      }
    } else if (currentState == LOBBY_STATE.GAMEOVER && !hasSetGameOverSettings) {
      hasSetGameOverSettings = true;
      // When the game ended through didNotBingo, playerRank was set to roundStartPlayerCount, so
      // this shows last place.
      statsRoundResultsText.text = "You ranked " + playerRank + " out of " + roundStartPlayerCount;
      if (spectatorMode) {
        statsRoundResultsText.text = string.Empty;
        advancementText.text = string.Empty;
      } else {
        switch (playerAdvancementStatus) {
          case ADVANCEMENT_STATUS.WON:
            advancementText.text = "Congrats. You won " + pointsEarned + " points!";
            break;
          case ADVANCEMENT_STATUS.LOST:
            advancementText.text = "You did not make it. Sorry.";
            break;
        }
      }
      for (int j = 0; j < 10; j++) {
        winnerNamesTextFields[j].text = winnersKeys[j];
        winnerTimesTextFields[j].text = winnersValues[j];
      }
      statsCountDownText.gameObject.SetActive(false);
    }
  }

  private void SubscribeToOpenGame()
  {
    // Reads the start time once. For example, a stored start of 1000 and a current time of 940
    // give a 60-second lobby countdown.
    FirebaseDatabase.DefaultInstance.GetReference("multigames/" + gameName + "/gameStartTime").GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> startTimeTask) {
      if (startTimeTask.IsFaulted) {
        lobbyCountDownText.text = "There was an error finding the next open game. Please try again later.";
      } else if (startTimeTask.IsCompleted) {
        // The stored value is parsed from its string form, so it must be a whole number of
        // seconds.
        gameStartTime = int.Parse(startTimeTask.Result.Value.ToString());
        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        int current_time = (int)(DateTime.UtcNow - epochStart).TotalSeconds;
        Debug.LogWarning("current_time: " + current_time);
        remainingTime = gameStartTime - current_time;
        // Subscribing to playerCount is also what adds this client to the game, and round-one
        // words are fetched so the card can be built before play.
        SubscribeToPlayerCountFromDB();
        GetRound1Words();
      }
    });
  }

  private void GetRoundPlayerCountFromDB()
  {
    // Reset before the asynchronous count, so the value reads 0 until the callback has counted
    // every child under this round's key.
    roundStartPlayerCount = 0;
    // EndRound calls this before the results move roundNumberWord on, so it counts the round just
    // played, including "DNF" placeholders; spectators removed their entry, so they are not
    // counted.
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerTimes/" + roundNumberWord : "partyPlay/" + gameName + "/playerTimes/" + roundNumberWord;
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        Debug.LogError("There was an error fetching round player count from DB");
      } else if (task.IsCompleted) {
        foreach (DataSnapshot child in task.Result.Children) {
          roundStartPlayerCount++;
        }
      }
    });
  }

  private void SubscribeToPlayerCountFromDB()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerCount" : "partyPlay/" + gameName + "/playerCount";
    // ValueChanged delivers the current value once at subscription and again after every change,
    // including this client's own increment.
    FirebaseDatabase.DefaultInstance.GetReference(database_string).ValueChanged += HandlePlayerCountValueChanged;
  }

  private void HandlePlayerCountValueChanged(object sender, ValueChangedEventArgs args)
  {
    if (args.DatabaseError != null) {
      Debug.LogError(args.DatabaseError.Message);
      return;
    }
    // On the first delivery the count does not include this client yet; the increment below brings
    // a second notification with the new value.
    initialPlayerCount = int.Parse(args.Snapshot.Value.ToString());
    if (!hasIncrementedPlayerCount) {
      hasIncrementedPlayerCount = true;
      // Only the first notification joins the game: it increments the shared counter and writes
      // this player's placeholder time for round one.
      ChangePlayerCount(addPlayer: true);
      LogInitialPlayerTime();
    } else {
      Debug.LogWarning("The value of the playerCount changed to " + initialPlayerCount);
    }
  }

  private void ChangePlayerCount(bool addPlayer)
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerCount" : "partyPlay/" + gameName + "/playerCount";
    // Both branches use database transactions, so clients joining or leaving at the same moment
    // each apply their own change instead of overwriting one another. A decrement runs at most
    // once until hasDecrementedPlayerCount is cleared; an increment has no such guard.
    if (!addPlayer && !hasDecrementedPlayerCount) {
      hasDecrementedPlayerCount = true;
      FirebaseDatabase.DefaultInstance.GetReference(database_string).RunTransaction(delegate(MutableData mutableData)
      {
        // The value is parsed from its string form, so the stored count must be numeric.
        int playerCount = int.Parse(mutableData.Value.ToString());
        playerCount--;
        mutableData.Value = playerCount;
        return TransactionResult.Success(mutableData);
      });
    } else if (addPlayer) {
      FirebaseDatabase.DefaultInstance.GetReference(database_string).RunTransaction(delegate(MutableData mutableData)
      {
        int playerCount = int.Parse(mutableData.Value.ToString());
        playerCount++;
        mutableData.Value = playerCount;
        return TransactionResult.Success(mutableData);
      });
    }
  }

  /// <summary>
  /// Writes "DNF" under this round's key so a player who never finishes is still counted in
  /// roundStartPlayerCount. When times are read with OrderByValue, Firebase sorts numbers before
  /// strings, so "DNF" entries come after every real time.
  /// </summary>
  private void LogInitialPlayerTime()
  {
    // Spectators never get a placeholder, which keeps them out of the round's player count.
    if (!spectatorMode) {
      if (isPublicGame) {
        mDatabaseRef.Child("multigames").Child(gameName).Child("playerTimes")
          .Child(roundNumberWord)
          .Child(playerName)
          .SetValueAsync("DNF");
      } else {
        mDatabaseRef.Child("partyPlay").Child(gameName).Child("playerTimes")
          .Child(roundNumberWord)
          .Child(playerName)
          .SetValueAsync("DNF");
      }
    }
  }

  /// <summary>
  /// Writing null deletes this player's entry for the current round, so the player is no longer
  /// counted or ranked in it.
  /// </summary>
  private void RemoveInitialPlayerTime()
  {
    if (isPublicGame) {
      mDatabaseRef.Child("multigames").Child(gameName).Child("playerTimes")
        .Child(roundNumberWord)
        .Child(playerName)
        .SetValueAsync(null);
    } else {
      mDatabaseRef.Child("partyPlay").Child(gameName).Child("playerTimes")
        .Child(roundNumberWord)
        .Child(playerName)
        .SetValueAsync(null);
    }
  }

  private void StartPreCountDown()
  {
    // Swaps the lobby canvas for the level canvas and gives five seconds of get-ready countdown;
    // only players get text input.
    levelCanvas.SetActive(true);
    lobbyCanvas.SetActive(false);
    remainingTime = 5f;
if (!spectatorMode) {
      textInputManager.ClearTextInput();
      textInputManager.ActivateTextInput();
    }
    currentState = LOBBY_STATE.PRECOUNTDOWN;
  }

  private void StartRound()
  {
    levelStartCountDownContainer.SetActive(false);
    // The twenty seconds here must match the 20f in LogPlayerTime, which works out elapsed time as
    // 20 minus remainingTime.
    remainingTime = 20f;
if (!spectatorMode) {
      textInputManager.ClearTextInput();
      // Input was enabled during the pre-countdown; here it is cleared and the listener that
      // reacts to typed words is turned on for the round.
      textInputManager.ActivateTextListener();
    }
    currentState = LOBBY_STATE.INROUND;
  }

  private void EndRound()
  {
    // The asynchronous count is started first, so it has the eight-second WAITFORRESULTS period to
    // return before the times are read and compared against it.
    GetRoundPlayerCountFromDB();
    remainingTime = 8f;
    if (spectatorMode) {
      statsRoundTimeText.text = "Spectator Mode.";
    } else if (roundTime > 0f) {
      statsRoundTimeText.text = "Your time was: " + roundTime + " seconds.";
    } else {
      statsRoundTimeText.text = "You did not finish...";
    }
    // The card moves on to the next round here, while the round-word fields change only when the
    // results advance this player.
    cardManager.IncrementRoundNumber();
    statsCanvas.SetActive(true);
    levelCompletePanel.SetActive(false);
    textInputManager.DeactivateTextListener();
    textInputManager.DeactivateTextInput();
    textInputManager.ClearTextInput();
    currentState = LOBBY_STATE.WAITFORRESULTS;
  }

  private void StartNextRound()
  {
    // Goes straight to PRECOUNTDOWN instead of through StartPreCountDown, because the level canvas
    // is already active; spectators do not see the get-ready panel.
    remainingTime = 5f;
    roundTime = 0f;
    levelStartCountDownContainer.SetActive(!spectatorMode);
    statsCanvas.SetActive(false);
    if (!spectatorMode) {
      textInputManager.ClearTextInput();
      textInputManager.ActivateTextInput();
    }
    winManager.ResetForNextRound();
    // Clears the top-ten text, the cached winners and all ten cutoff markers, so the next results
    // screen starts empty.
    for (int i = 0; i < 10; i++) {
      winnerNamesTextFields[i].text = string.Empty;
      winnerTimesTextFields[i].text = string.Empty;
      winnersKeys[i] = string.Empty;
      winnersValues[i] = string.Empty;
      roundCutoffs[i].SetActive(false);
    }
    // roundNumberWord has already been advanced by the results callback, so the new placeholder
    // goes under the next round's key.
    LogInitialPlayerTime();
    currentState = LOBBY_STATE.PRECOUNTDOWN;
  }

  private void FetchPlayerTimesFromDB()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerTimes/" + roundNumberWord : "partyPlay/" + gameName + "/playerTimes/" + roundNumberWord;
    // OrderByValue returns finish times in ascending order with "DNF" strings after them, so each
    // child's position is its rank.
    FirebaseDatabase.DefaultInstance.GetReference(database_string).OrderByValue().GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        Debug.LogError("There was an error fetching times from db");
        statsCountDownText.text = "There was an error getting the player times. Please try again later.";
      } else if (task.IsCompleted) {
        int rank = 0;
        // A playing user with no time is marked as not having finished and placed last; AFTERROUND
        // acts on this flag.
        if (roundTime <= 0f && !spectatorMode) {
          didNotBingo = true;
          playerRank = roundStartPlayerCount;
        }
        // Spectators are ranked first and always move on; the game ends for them when two or fewer
        // players started the round, the same test as the final round for players.
        if (spectatorMode) {
          playerRank = 1;
          hasGotPlayerRank = true;
          UpdateRoundNumberWord();
          if (roundStartPlayerCount <= 2) {
            playerAdvancementStatus = ADVANCEMENT_STATUS.WON;
            currentState = LOBBY_STATE.GAMEOVER;
          } else {
            playerAdvancementStatus = ADVANCEMENT_STATUS.ADVANCED;
          }
        }
        // rank counts every child, "DNF" ones included, so after the increment it is this child's
        // 1-based position; only the first ten are stored for display.
        foreach (DataSnapshot item in task.Result.Children) {
          if (rank < 10) {
            winnersKeys[rank] = item.Key;
            winnersValues[rank] = item.Value.ToString();
          }
          rank++;
          // Only a real time counts as a match. A player whose entry is still "DNF" never sets
          // hasGotPlayerRank here and is handled through didNotBingo instead.
          if (item.Key == playerName && item.Value.ToString() != "DNF") {
            playerRank = rank;
            hasGotPlayerRank = true;
            // Advancing means finishing in the top half, rounded up. With 5 starters the cutoff is
            // ceil(2.5) = 3, so ranks 1 to 3 advance and ranks 4 and 5 lose.
            if (playerRank <= Math.Ceiling(roundStartPlayerCount / 2f)) {
              //Number of bingos
              pointsEarned += lastRoundNumber;
              UpdateRoundNumberWord();
              //Got to last round
              if (roundStartPlayerCount <= 2) {
                // Winner bonus is one point per ten players, rounded up: 23 players give ceil(2.3)
                // = 3 extra points.
                pointsEarned += (int)Math.Ceiling(initialPlayerCount / 10d);
                playerAdvancementStatus = ADVANCEMENT_STATUS.WON;
                // The leaderboard call takes 1, 0 on a win and 0, 1 on a loss, along with the
                // rounds value and points.
                firebaseManager.UpdateLeaderBoardRecord(playerName, 1, 0, lastRoundNumber, pointsEarned);
                isGameWinner = true;
                currentState = LOBBY_STATE.GAMEOVER;
              } else {
                playerAdvancementStatus = ADVANCEMENT_STATUS.ADVANCED;
              }
            } else {
              playerAdvancementStatus = ADVANCEMENT_STATUS.LOST;
              // A player out of the top half records the loss with lastRoundNumber - 1 and ends
              // the game; the round word is not advanced for them.
              firebaseManager.UpdateLeaderBoardRecord(playerName, 0, 1, lastRoundNumber - 1, pointsEarned);
              currentState = LOBBY_STATE.GAMEOVER;
            }
          }
        }
      }
    });
  }

  /// <summary>
  /// Public entry point for when the player completes the round; it shows the completion panel,
  /// stops typing and writes this player's time over the "DNF" placeholder.
  /// </summary>
  public void LogPlayerTime()
  {
    levelCompletePanel.SetActive(true);
    textInputManager.DeactivateTextInput();
    // Elapsed time is the twenty-second round length minus the time left. With 12.3456 seconds
    // left: 7.6544, times 100 gives 765.44, rounded to 765, divided by 100 gives 7.65.
    roundTime = 20f - remainingTime;
    roundTime = Mathf.Round(roundTime * 100f) / 100f;
    // Sent as a double so the database stores a number, which sorts ahead of "DNF" strings under
    // OrderByValue.
    double loggedTime = Math.Round(roundTime, 2);
    if (isPublicGame) {
      mDatabaseRef.Child("multigames").Child(gameName).Child("playerTimes")
        .Child(roundNumberWord)
        .Child(playerName)
        .SetValueAsync(loggedTime);
    } else {
      mDatabaseRef.Child("partyPlay").Child(gameName).Child("playerTimes")
        .Child(roundNumberWord)
        .Child(playerName)
        .SetValueAsync(loggedTime);
    }
  }

  public void OnLobbyNameButtonPress()
  {
    // Makes the button image fully opaque and gives the name text that same whole color, not only
    // its alpha.
    Image buttonImage = lobbyNameButton.GetComponent<Image>();
    Color color = buttonImage.color;
    color.a = 1f;
    buttonImage.color = color;
    lobbyNameText.color = color;
  }

  private void SubscribeToPartyPlayGame()
  {
    // Reads the whole party node to find hostId; only the user whose id matches gets isHost and
    // the visible start button.
    FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error joining the game. Please try again later.";
      } else if (task.IsCompleted) {
        // Assumes the party node is an object with a hostId string; the cast gives access to its
        // fields by key.
        IDictionary<string, object> gameData = (IDictionary<string, object>)task.Result.Value;
        string hostId = (string)gameData["hostId"];
        if (playerUserId == hostId) {
          isHost = true;
          hostStartButtonObject.SetActive(true);
        }
        // The start time is read but not used; its success only gates the subscriptions.
        // remainingTime stays at its large default until gameStartIn30 turns on.
        FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName + "/gameStartTime").GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> startTimeTask) {
          if (startTimeTask.IsFaulted) {
            lobbyCountDownText.text = "There was an error finding the next open game. Please try again later.";
          } else if (startTimeTask.IsCompleted) {
            SubscribeToPlayerCountFromDB();
            SubscribeToGameStartIn30FromDB();
            GetRound1Words();
          }
        });
      }
    });
  }

  /// <summary>
  /// Party games only; this flag is how the host's button press reaches every client.
  /// </summary>
  private void SubscribeToGameStartIn30FromDB()
  {
    FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName + "/gameStartIn30").ValueChanged += HandleGameStartIn30ValueChanged;
  }

  private void HandleGameStartIn30ValueChanged(object sender, ValueChangedEventArgs args)
  {
    if (args.DatabaseError != null) {
      Debug.LogError(args.DatabaseError.Message);
      return;
    }
    // Any value other than "false", compared without case, starts the countdown. ValueChanged also
    // fires once on subscription, so joining after the host pressed start also sets the countdown.
    string startValue = args.Snapshot.Value.ToString().ToLower();
    if (!(startValue == "false")) {
      DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      int current_time = (int)(DateTime.UtcNow - epochStart).TotalSeconds;
      Debug.LogWarning("current_time: " + current_time);
      // Each client counts 30 seconds from when it sees the change, so remainingTime always comes
      // out as exactly 30 and is not tied to a shared timestamp.
      gameStartTime = current_time + 30;
      remainingTime = gameStartTime - current_time;
    }
  }

  public void OnHostStartPress()
  {
    // Marks the party game as in progress, then sets the flag that every client's
    // HandleGameStartIn30ValueChanged reacts to, the host's own included.
    mDatabaseRef.Child("partyPlay").Child(gameName).Child("gameInProgress")
      .SetValueAsync(1);
    mDatabaseRef.Child("partyPlay").Child(gameName).Child("gameStartIn30")
      .SetValueAsync(true);
  }

  public void ExitLobby()
  {
    // Leaving from the lobby undoes the join: it decrements the shared count once, deletes this
    // player's placeholder, removes both listeners, then loads the main menu.
    ChangePlayerCount(addPlayer: false);
    RemoveInitialPlayerTime();
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerCount" : "partyPlay/" + gameName + "/playerCount";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).ValueChanged -= HandlePlayerCountValueChanged;
    FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName + "/gameStartIn30").ValueChanged -= HandleGameStartIn30ValueChanged;
    levelManager.LoadLevel("01 Main Menu");
  }

  public void ExitGame()
  {
    // Unlike ExitLobby, this removes the listeners but leaves playerCount and the time entries
    // unchanged.
    string database_string = isPublicGame ? "multigames/" + gameName + "/playerCount" : "partyPlay/" + gameName + "/playerCount";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).ValueChanged -= HandlePlayerCountValueChanged;
    FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName + "/gameStartIn30").ValueChanged -= HandleGameStartIn30ValueChanged;
    // Only the winner of a party game resets the lobby; everyone else goes through the ad path,
    // which always ends in the main menu.
    if (!isPublicGame && isGameWinner) {
      ResetPrivateLobby();
    } else {
      TryToPlayAd();
    }
  }

  public void ResetPrivateLobby()
  {
    // Reads the stored host id so the reset request keeps the same host for the party code.
    FirebaseDatabase.DefaultInstance.GetReference("partyPlay/" + gameName + "/hostId").GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        Debug.LogError("There was an error getting the host's ID");
      } else if (task.IsCompleted) {
        string hostId = task.Result.Value.ToString();
        string url = "https://functions.example/createPrivateGameCode";
        // The JSON body is built by plain string joining from gameName and hostId.
        string bodyJsonString = "{\"privateCode\":\"" + gameName + "\", \"hostId\":\"" + hostId + "\"}";
        StartCoroutine(CreatePrivateGameCode(url, bodyJsonString));
      }
    });
  }

  /// <summary>
  /// Coroutine that POSTs the JSON body and waits for the reply; every outcome loads the main menu,
  /// and only the logging differs.
  /// </summary>
  private IEnumerator CreatePrivateGameCode(string url, string bodyJsonString)
  {
    UnityWebRequest request = new UnityWebRequest(url, "POST");
    byte[] bodyRaw = new UTF8Encoding().GetBytes(bodyJsonString);
    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
    request.downloadHandler = new DownloadHandlerBuffer();
    request.SetRequestHeader("Content-Type", "application/json");
    yield return request.SendWebRequest();
    // Only connection-level failures take this branch; HTTP error replies reach the else branch
    // and are told apart by responseCode.
    if (request.isNetworkError) {
      Debug.LogError("Something went wrong, and returned error: " + request.error);
      levelManager.LoadLevel("01 Main Menu");
    } else {
      Debug.Log("Response: " + request.downloadHandler.text);
      if (request.responseCode == 200) {
        levelManager.LoadLevel("01 Main Menu");
      } else {
        levelManager.LoadLevel("01 Main Menu");
        Debug.LogError("There was an error creating the game code. Please try again later.");
      }
    }
    // Releases the request's native resources once the reply has been handled.
    request.Dispose();
  }

  public void OnToggleSpectatorModePress()
  {
    Image buttonImage = spectatorButton.GetComponent<Image>();
    Color color = buttonImage.color;
    color.a = 1f;
    buttonImage.color = color;
    // Switching modes also switches the text input, hides the practice panel and relabels the
    // button to offer the opposite mode.
    spectatorMode = !spectatorMode;
    textInputManager.ToggleSpectatorMode(spectatorMode);
    practiceContainer.SetActive(false);
    specatorButtonText.text = spectatorMode ? "ENABLE PLAY MODE" : "ENABLE SPECTATOR MODE";
    // Entering spectator mode passes false and decrements the count; leaving it passes true and
    // increments it.
    ChangePlayerCount(!spectatorMode);
    if (spectatorMode) {
      RemoveInitialPlayerTime();
    } else {
      // Clears the decrement guard so a later switch back to spectating, or leaving, can decrement
      // again.
      hasDecrementedPlayerCount = false;
      LogInitialPlayerTime();
    }
  }

  private void TryToPlayAd()
  {
    // Ads apply only to public games. The games-played counter in prefs goes up on each exit; at
    // three, and when GetRemovedAds returns 0, it goes back to 0 and a rewarded video is tried.
    // For example, a stored 2 becomes 3, is reset to 0, and the ad shows.
    if (isPublicGame) {
      int gamesPlayed = PlayerPrefsManager.GetGamesPlayed();
      gamesPlayed++;
      PlayerPrefsManager.SetGamesPlayed(gamesPlayed);
      if (gamesPlayed >= 3 && firebaseManager.GetRemovedAds() == 0) {
        gamesPlayed = 0;
        PlayerPrefsManager.SetGamesPlayed(gamesPlayed);
        if (Advertisement.IsReady("rewardedVideo")) {
          ShowOptions options = new ShowOptions {
            resultCallback = HandleShowResult
          };
          // When the ad is shown, leaving the scene is left to HandleShowResult, so the menu loads
          // after the ad ends.
          Advertisement.Show("rewardedVideo", options);
        } else {
          levelManager.LoadLevel("01 Main Menu");
        }
      } else {
        levelManager.LoadLevel("01 Main Menu");
      }
    } else {
      levelManager.LoadLevel("01 Main Menu");
    }
  }

  private void HandleShowResult(ShowResult result)
  {
    // Every result, finished, skipped or failed, is logged and then leads to the main menu.
    switch (result) {
      case ShowResult.Finished:
        Debug.Log("The ad was successfully shown.");
        break;
      case ShowResult.Skipped:
        Debug.Log("The ad was skipped before reaching the end.");
        break;
      case ShowResult.Failed:
        Debug.LogError("The ad failed to be shown.");
        break;
    }
    levelManager.LoadLevel("01 Main Menu");
  }

  private void UpdateRoundNumberWord()
  {
    // Keeps the round just played in lastRoundNumber, moves roundNumber on, starts fetching the
    // new round's words and switches the playerTimes key. After round 25 no case matches, so the
    // key stays "twentyFive" and no words are fetched.
    lastRoundNumber = roundNumber;
    roundNumber++;
    switch (roundNumber) {
      case 2:
        // Each GetRoundNWords builds its own fixed path, so starting the fetch before
        // roundNumberWord changes does not affect which list is read.
        GetRound2Words();
        roundNumberWord = "two";
        break;
      case 3:
        GetRound3Words();
        roundNumberWord = "three";
        break;
      case 4:
        GetRound4Words();
        roundNumberWord = "four";
        break;
      case 5:
        GetRound5Words();
        roundNumberWord = "five";
        break;
      case 6:
        GetRound6Words();
        roundNumberWord = "six";
        break;
      case 7:
        GetRound7Words();
        roundNumberWord = "seven";
        break;
      case 8:
        GetRound8Words();
        roundNumberWord = "eight";
        break;
      case 9:
        GetRound9Words();
        roundNumberWord = "nine";
        break;
      case 10:
        GetRound10Words();
        roundNumberWord = "ten";
        break;
      case 11:
        GetRound11Words();
        roundNumberWord = "eleven";
        break;
      case 12:
        GetRound12Words();
        roundNumberWord = "twelve";
        break;
      case 13:
        GetRound13Words();
        roundNumberWord = "thirteen";
        break;
      case 14:
        GetRound14Words();
        roundNumberWord = "fourteen";
        break;
      case 15:
        GetRound15Words();
        roundNumberWord = "fifteen";
        break;
      case 16:
        GetRound16Words();
        roundNumberWord = "sixteen";
        break;
      case 17:
        GetRound17Words();
        roundNumberWord = "seventeen";
        break;
      case 18:
        GetRound18Words();
        roundNumberWord = "eighteen";
        break;
      case 19:
        GetRound19Words();
        roundNumberWord = "nineteen";
        break;
      case 20:
        GetRound20Words();
        roundNumberWord = "twenty";
        break;
      case 21:
        // From 21 on the keys are camel-cased joined words, and the database keys must use the
        // same spelling.
        GetRound21Words();
        roundNumberWord = "twentyOne";
        break;
      case 22:
        GetRound22Words();
        roundNumberWord = "twentyTwo";
        break;
      case 23:
        GetRound23Words();
        roundNumberWord = "twentyThree";
        break;
      case 24:
        GetRound24Words();
        roundNumberWord = "twentyFour";
        break;
      case 25:
        GetRound25Words();
        roundNumberWord = "twentyFive";
        break;
    }
  }

  /// <summary>
  /// Only round one is fetched at join time; later rounds are fetched by UpdateRoundNumberWord as
  /// the player advances.
  /// </summary>
  private void GetRound1Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round1Words" : "partyPlay/" + gameName + "/round1Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        // The value must come back as a List<object>, so the words have to be stored as an array;
        // each entry is turned into a string.
        foreach (object item in (List<object>)task.Result.Value) {
          round1Words.Add(item.ToString());
        }
        // Hands the finished list to CardManager together with its round number, which builds the
        // card from it.
        cardManager.SetRoundWords(round1Words, 1);
      }
    });
  }

  private void GetRound2Words()
  {
    // Same pattern as round one, reading round2Words from whichever root this game uses.
    string database_string = isPublicGame ? "multigames/" + gameName + "/round2Words" : "partyPlay/" + gameName + "/round2Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round2Words.Add(item.ToString());
        }
        // Called once when roundNumber reaches 2, so the list is only filled once.
        cardManager.SetRoundWords(round2Words, 2);
      }
    });
  }

  private void GetRound3Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round3Words" : "partyPlay/" + gameName + "/round3Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round3Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round3Words, 3);
      }
    });
  }

  private void GetRound4Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round4Words" : "partyPlay/" + gameName + "/round4Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round4Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round4Words, 4);
      }
    });
  }

  /// <summary>
  /// Round five follows the same read, convert and hand-over steps as the earlier rounds.
  /// </summary>
  private void GetRound5Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round5Words" : "partyPlay/" + gameName + "/round5Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round5Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round5Words, 5);
      }
    });
  }

  private void GetRound6Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round6Words" : "partyPlay/" + gameName + "/round6Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round6Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round6Words, 6);
      }
    });
  }

  private void GetRound7Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round7Words" : "partyPlay/" + gameName + "/round7Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round7Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round7Words, 7);
      }
    });
  }

  private void GetRound8Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round8Words" : "partyPlay/" + gameName + "/round8Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round8Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round8Words, 8);
      }
    });
  }

  private void GetRound9Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round9Words" : "partyPlay/" + gameName + "/round9Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round9Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round9Words, 9);
      }
    });
  }

  /// <summary>
  /// Round ten follows the same steps; a failed read shows its error in the lobby text even while
  /// the game is in later screens.
  /// </summary>
  private void GetRound10Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round10Words" : "partyPlay/" + gameName + "/round10Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round10Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round10Words, 10);
      }
    });
  }

  private void GetRound11Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round11Words" : "partyPlay/" + gameName + "/round11Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round11Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round11Words, 11);
      }
    });
  }

  private void GetRound12Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round12Words" : "partyPlay/" + gameName + "/round12Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round12Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round12Words, 12);
      }
    });
  }

  private void GetRound13Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round13Words" : "partyPlay/" + gameName + "/round13Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round13Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round13Words, 13);
      }
    });
  }

  private void GetRound14Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round14Words" : "partyPlay/" + gameName + "/round14Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round14Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round14Words, 14);
      }
    });
  }

  /// <summary>
  /// Round fifteen words are fetched when UpdateRoundNumberWord reaches case 15.
  /// </summary>
  private void GetRound15Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round15Words" : "partyPlay/" + gameName + "/round15Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round15Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round15Words, 15);
      }
    });
  }

  private void GetRound16Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round16Words" : "partyPlay/" + gameName + "/round16Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round16Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round16Words, 16);
      }
    });
  }

  private void GetRound17Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round17Words" : "partyPlay/" + gameName + "/round17Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round17Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round17Words, 17);
      }
    });
  }

  private void GetRound18Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round18Words" : "partyPlay/" + gameName + "/round18Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round18Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round18Words, 18);
      }
    });
  }

  private void GetRound19Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round19Words" : "partyPlay/" + gameName + "/round19Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round19Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round19Words, 19);
      }
    });
  }

  /// <summary>
  /// Round twenty's list is filled and passed to CardManager as round 20.
  /// </summary>
  private void GetRound20Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round20Words" : "partyPlay/" + gameName + "/round20Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round20Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round20Words, 20);
      }
    });
  }

  /// <summary>
  /// Reads round21Words, while the playerTimes key for this round is spelled "twentyOne".
  /// </summary>
  private void GetRound21Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round21Words" : "partyPlay/" + gameName + "/round21Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round21Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round21Words, 21);
      }
    });
  }

  private void GetRound22Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round22Words" : "partyPlay/" + gameName + "/round22Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round22Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round22Words, 22);
      }
    });
  }

  private void GetRound23Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round23Words" : "partyPlay/" + gameName + "/round23Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round23Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round23Words, 23);
      }
    });
  }

  private void GetRound24Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round24Words" : "partyPlay/" + gameName + "/round24Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round24Words.Add(item.ToString());
        }
        cardManager.SetRoundWords(round24Words, 24);
      }
    });
  }

  /// <summary>
  /// Round twenty-five is the last round with a word list; no later round fetches words.
  /// </summary>
  private void GetRound25Words()
  {
    string database_string = isPublicGame ? "multigames/" + gameName + "/round25Words" : "partyPlay/" + gameName + "/round25Words";
    FirebaseDatabase.DefaultInstance.GetReference(database_string).GetValueAsync().ContinueWithOnMainThread(delegate(System.Threading.Tasks.Task<DataSnapshot> task) {
      if (task.IsFaulted) {
        lobbyCountDownText.text = "There was an error getting the word list. Please try again later.";
      } else if (task.IsCompleted) {
        foreach (object item in (List<object>)task.Result.Value) {
          round25Words.Add(item.ToString());
        }
        // The last list handed to CardManager, with round number 25.
        cardManager.SetRoundWords(round25Words, 25);
      }
    });
  }
}
