/*
 * Runs the party play menus: a public lobby list with a countdown for each lobby, and private
 * games created or joined with a typed code. Button handlers and database callbacks never touch
 * the UI directly; they set text and button-state fields plus change flags, and Update applies
 * these once per frame. Opening the public menu reads the current lobby game name, then six start
 * times, which Update counts down while the menu stays open. Private create checks that the code
 * is free and posts it to a cloud function. Private join checks that the game exists and is idle,
 * then stores its name and loads the gameplay scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PartyPlayManager : MonoBehaviour
{
    /// <summary>
    /// Holds the private code. Input is trimmed and lowercased before use, so "ABCdefgh " and
    /// "abcdefgh" name the same game.
    /// </summary>
    [SerializeField] InputField privateInput;
    /// <summary>
    /// Panel whose child Text shows statusText; Update hides the panel while the text is empty.
    /// </summary>
    [SerializeField] GameObject partyStatus;

    /// <summary>
    /// The create, join and back buttons are enabled and disabled together by
    /// SetButtonGroupInteraction; the lobby buttons are not part of that group.
    /// </summary>
    [SerializeField] Button createButton;
    [SerializeField] Button joinButton;
    [SerializeField] Button backButton;

    /// <summary>
    /// Lobby buttons 1 to 6 match lobbyTimes[0] to lobbyTimes[5]; Update sets their interactability
    /// and label from the countdown.
    /// </summary>
    [SerializeField] Button lobby1Button;
    [SerializeField] Button lobby2Button;
    [SerializeField] Button lobby3Button;
    [SerializeField] Button lobby4Button;
    [SerializeField] Button lobby5Button;
    [SerializeField] Button lobby6Button;

    /// <summary>
    /// These flags are set by the button handlers and their callbacks, and Update applies them to
    /// the UI on the main thread.
    /// </summary>
    bool hasStatusTextChanged = false;
    /// <summary>
    /// Holds the latest status message. When several are set before the next frame, only the last
    /// one is shown.
    /// </summary>
    String statusText;

    /// <summary>
    /// Asks Update to push isButtonsActive onto the create, join and back buttons.
    /// </summary>
    bool hasButtonActivationChanged = false;
    bool isButtonsActive = false;
    /// <summary>
    /// Gates the countdown in Update. FetchPublicLobbies sets it and ClosePublicLobbyMenu clears
    /// it.
    /// </summary>
    bool isPublicMenuOpen = false;

    /// <summary>
    /// Seconds left until each of the six lobbies starts. The values begin at zero, so before the
    /// fetched times arrive, the first frame's decrement makes them negative and every lobby shows
    /// as already begun.
    /// </summary>
    private float[] lobbyTimes = new float[6];
    /// <summary>
    /// Base lobby name read from multigames/currentLobbyGame. The six lobby paths and the public
    /// game name are built from it.
    /// </summary>
    private String gameName;

    private FirebaseManager firebaseManager;
    private LevelManager levelManager;

    private DatabaseReference mDatabaseRef;

    void Start()
    {
        mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;

        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }
        levelManager = FindObjectOfType<LevelManager>();
        if (!levelManager)
        {
            Debug.LogError(gameObject + " couldn't find LeveleManager");
        }
    }

    void Update()
    {
        // The flag is cleared before the text is applied. An empty status hides the panel instead
        // of showing a blank box.
        if (hasStatusTextChanged)
        {
            hasStatusTextChanged = false;
            partyStatus.GetComponentInChildren<Text>().text = statusText;
            partyStatus.SetActive(!String.IsNullOrEmpty(statusText));
        }

        if (hasButtonActivationChanged)
        {
            hasButtonActivationChanged = false;
            SetButtonGroupInteraction();
        }

        // On every frame with the menu open, the frame time is subtracted from all six counters,
        // whether or not their fetch has finished.
        if (isPublicMenuOpen)
        {
            lobbyTimes[0] -= Time.deltaTime;
            lobbyTimes[1] -= Time.deltaTime;
            lobbyTimes[2] -= Time.deltaTime;
            lobbyTimes[3] -= Time.deltaTime;
            lobbyTimes[4] -= Time.deltaTime;
            lobbyTimes[5] -= Time.deltaTime;

            // A lobby stays joinable while its time is zero or more. At 0.4 seconds left it is
            // still clickable and shows GAME BEGINS IN 0.
            lobby1Button.interactable = lobbyTimes[0] >= 0;
            lobby2Button.interactable = lobbyTimes[1] >= 0;
            lobby3Button.interactable = lobbyTimes[2] >= 0;
            lobby4Button.interactable = lobbyTimes[3] >= 0;
            lobby5Button.interactable = lobbyTimes[4] >= 0;
            lobby6Button.interactable = lobbyTimes[5] >= 0;

            // FloorToInt drops the fraction, so 59.7 seconds left shows as GAME BEGINS IN 59.
            lobby1Button.GetComponentInChildren<Text>().text = lobbyTimes[0] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[0]) : "GAME HAS BEGUN";
            lobby2Button.GetComponentInChildren<Text>().text = lobbyTimes[1] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[1]) : "GAME HAS BEGUN";
            lobby3Button.GetComponentInChildren<Text>().text = lobbyTimes[2] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[2]) : "GAME HAS BEGUN";
            lobby4Button.GetComponentInChildren<Text>().text = lobbyTimes[3] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[3]) : "GAME HAS BEGUN";
            lobby5Button.GetComponentInChildren<Text>().text = lobbyTimes[4] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[4]) : "GAME HAS BEGUN";
            lobby6Button.GetComponentInChildren<Text>().text = lobbyTimes[5] >= 0 ? "GAME BEGINS IN " + Mathf.FloorToInt(lobbyTimes[5]) : "GAME HAS BEGUN";
        }

    }

    /// <summary>
    /// Starts the countdown right away, then reads the current lobby name. The start times are
    /// requested only from inside that callback, so gameName is set before the six paths are built
    /// from it.
    /// </summary>
    public void FetchPublicLobbies()
    {
        isPublicMenuOpen = true;

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/currentLobbyGame")
                    .GetValueAsync().ContinueWith(task =>
                    {
                        // This callback comes from ContinueWith, so it may run off Unity's main
                        // thread. It writes only gameName and, through GetAllStartTimes,
                        // lobbyTimes, which Update then reads.
                        if (task.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (task.IsCompleted)
                        {
                            gameName = task.Result.Value.ToString();
                            GetAllStartTimes();
                        }
                    });
    }

    /// <summary>
    /// Takes the current Unix time once and subtracts it from each of six stored start times, which
    /// are read in parallel. Lobby 0 is gameName itself, and lobbies 1 to 5 add the suffixes a to
    /// e. A start time of 1000 with current_time 940 gives 60 seconds. A failed read leaves that
    /// lobby's counter where it was.
    /// </summary>
    private void GetAllStartTimes()
    {
        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Whole seconds since the Unix epoch in UTC, the unit the stored start times are
        // subtracted in.
        int current_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
        Debug.LogWarning("current_time: " + current_time);

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime0 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[0] = int.Parse(lobbyTime0) - current_time;
                        }
                    });

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "a" + "/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime1 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[1] = int.Parse(lobbyTime1) - current_time;
                        }
                    });

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "b/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime2 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[2] = int.Parse(lobbyTime2) - current_time;
                        }
                    });

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "c/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime3 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[3] = int.Parse(lobbyTime3) - current_time;
                        }
                    });

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "d/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime4 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[4] = int.Parse(lobbyTime4) - current_time;
                        }
                    });

        FirebaseDatabase.DefaultInstance
                    .GetReference("multigames/" + gameName + "e/gameStartTime")
                    .GetValueAsync().ContinueWith(startTimeTask =>
                    {
                        if (startTimeTask.IsFaulted)
                        {
                            Debug.LogError("There was an error finding the next open game. Please try again later.");
                        }
                        else if (startTimeTask.IsCompleted)
                        {
                            String lobbyTime5 = startTimeTask.Result.Value.ToString();
                            lobbyTimes[5] = int.Parse(lobbyTime5) - current_time;
                        }
                    });
    }

    /// <summary>
    /// The last fetched times are kept and stop counting down while the menu is closed. The next
    /// FetchPublicLobbies overwrites them as its reads complete.
    /// </summary>
    public void ClosePublicLobbyMenu()
    {
        isPublicMenuOpen = false;
    }

    /// <summary>
    /// Disables the button group and shows a wait message. It then either rejects codes under 8
    /// characters or checks whether partyPlay/&lt;code&gt; already exists; only a free code reaches
    /// the cloud function. Every failure path re-enables the buttons and sets a message.
    /// </summary>
    public void OnCreatePrivateButtonPress()
    {
        hasButtonActivationChanged = true;
        isButtonsActive = false;

        hasStatusTextChanged = true;
        statusText = "Attempting to create game. Please wait...";

        String createPartyTextStr = privateInput.text.Trim().ToLower();
        // Length is counted after trimming, so a code made of spaces around seven letters is
        // rejected. The flags are read only once per frame, so the error text set here replaces
        // the wait message before that message is ever shown.
        if (createPartyTextStr == null || createPartyTextStr.Length < 8)
        {
            hasStatusTextChanged = true;
            statusText = "You must enter an ID of at least 8 characters.";
            hasButtonActivationChanged = true;
            isButtonsActive = true;
        }
        else
        {
            // The lookup's callback uses ContinueWithOnMainThread, which keeps it on Unity's main
            // thread, where StartCoroutine below must be called.
            FirebaseDatabase.DefaultInstance
                        .GetReference("partyPlay/" + createPartyTextStr)
                        .GetValueAsync().ContinueWithOnMainThread(task =>
                        {
                            if (task.IsFaulted)
                            {
                                hasStatusTextChanged = true;
                                statusText = "There was a network error. Check your connection and try again.";
                                hasButtonActivationChanged = true;
                                isButtonsActive = true;
                            }
                            else if (task.IsCompleted)
                            {
                                // A missing snapshot or a null value means no game uses this code
                                // yet.
                                if (task.Result == null || task.Result.Value == null)
                                {
                                    String url = "https://cloudfunctions.example/createPrivateGameCode";
                                    // The request body carries the code and the signed-in user's
                                    // id as hostId.
                                    String bodyJsonString = "{\"privateCode\":\"" + createPartyTextStr + "\", \"hostId\":\"" + firebaseManager.GetUserId() + "\"}";
                                    StartCoroutine(CreatePrivateGameCode(url, bodyJsonString));
                                }
                                else
                                {
                                    hasStatusTextChanged = true;
                                    statusText = "That private code already exists.";
                                    hasButtonActivationChanged = true;
                                    isButtonsActive = true;
                                }
                            }
                        });
        }
    }

    // Helper function for dealing with the Network request and API response for a create party action
    IEnumerator CreatePrivateGameCode(string url, string bodyJsonString)
    {
        // Posts the JSON body as UTF-8 and waits for the response; the coroutine resumes on the
        // main thread once SendWebRequest completes.
        var request = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = new UTF8Encoding().GetBytes(bodyJsonString);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();

        // isNetworkError covers failures to reach the server. An HTTP error status still lands in
        // the else branch and is judged by responseCode there.
        if (request.isNetworkError)
        {
            Debug.LogError("Something went wrong, and returned error: " + request.error);
            hasStatusTextChanged = true;
            statusText = "There was a network error. Check your connection and try again.";
            hasButtonActivationChanged = true;
            isButtonsActive = true;
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);
            // Any status but 200 is an error to report; the buttons are enabled again either way.
            if (request.responseCode == 200)
            {
                hasButtonActivationChanged = true;
                isButtonsActive = true;
                hasStatusTextChanged = true;
                statusText = "Your game was created successfully.";
            }
            else
            {
                hasButtonActivationChanged = true;
                isButtonsActive = true;
                hasStatusTextChanged = true;
                statusText = "There was an error creating the game code. Please try again later.";
            }
        }
        // Dispose runs on both branches once the request has finished.
        request.Dispose();
    }

    /// <summary>
    /// Clears the status and disables the buttons, then looks up partyPlay/&lt;code&gt;. A game
    /// that is missing, or has gameInProgress above zero, is refused with a message. Otherwise its
    /// name and the Private play type are stored in PlayerPrefsManager and the gameplay scene
    /// loads.
    /// </summary>
    public void OnJoinPrivateButtonPress()
    {
        hasButtonActivationChanged = true;
        isButtonsActive = false;

        hasStatusTextChanged = true;
        // An empty status hides the panel on the next frame.
        statusText = "";

        String joinPartyStr = privateInput.text.Trim().ToLower();
        if (joinPartyStr == null || joinPartyStr.Length < 8)
        {
            hasStatusTextChanged = true;
            statusText = "You must enter an ID of at least 8 characters.";
            hasButtonActivationChanged = true;
            isButtonsActive = true;
        }
        else
        {
            FirebaseDatabase.DefaultInstance
                        .GetReference("partyPlay/" + joinPartyStr)
                        .GetValueAsync().ContinueWithOnMainThread(task =>
                        {
                            if (task.IsFaulted)
                            {
                                Debug.LogError("There was an error connecting to the DB");
                                hasStatusTextChanged = true;
                                statusText = "There was a network error. Check your connection and try again.";
                                hasButtonActivationChanged = true;
                                isButtonsActive = true;
                            }
                            else if (task.IsCompleted)
                            {
                                if (task.Result == null || task.Result.Value == null)
                                {
                                    hasStatusTextChanged = true;
                                    statusText = "Couldn't find private game with that code.";
                                    hasButtonActivationChanged = true;
                                    isButtonsActive = true;
                                }
                                else
                                {
                                    IDictionary<string, object> openGameData = task.Result.Value as IDictionary<string, object>;
                                    // The record is read as a dictionary, and gameInProgress is
                                    // converted to an int. So 0 means the game is idle and any
                                    // positive value means a match is running.
                                    int gameInProgress = Convert.ToInt32(openGameData["gameInProgress"]);
                                    if (gameInProgress > 0)
                                    {
                                        hasStatusTextChanged = true;
                                        statusText = "That game is currently being played.";
                                        hasButtonActivationChanged = true;
                                        isButtonsActive = true;
                                    }
                                    else
                                    {
                                        PlayerPrefsManager.SetGameName(joinPartyStr);
                                        PlayerPrefsManager.SetPartyGame((int)GamePlayType.Private);
                                        // The buttons stay disabled on this path because the scene
                                        // is being replaced.
                                        levelManager.LoadLevel("02 Gameplay");
                                    }
                                }
                            }
                        });
        }
    }

    /// <summary>
    /// Joins without another database read. The game name is gameName followed by the code the
    /// button passes. Update has already made the button non-interactable for any lobby whose
    /// countdown has run out. The buttons stay disabled because the gameplay scene loads next.
    /// </summary>
    public void OnJoinPublicGamePress(String lobbyButtonCode)
    {
        hasButtonActivationChanged = true;
        isButtonsActive = false;

        PlayerPrefsManager.SetGameName(this.gameName + lobbyButtonCode);
        PlayerPrefsManager.SetPartyGame((int)GamePlayType.Public);
        levelManager.LoadLevel("02 Gameplay");
    }

    /// <summary>
    /// Applies one shared flag to all three buttons, so they are never left in different states
    /// after an update.
    /// </summary>
    private void SetButtonGroupInteraction()
    {
        createButton.interactable = isButtonsActive;
        joinButton.interactable = isButtonsActive;
        backButton.interactable = isButtonsActive;
    }
}
