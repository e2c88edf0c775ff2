/*
 * Runs the settings screen: music and sound toggles saved through PlayerPrefsManager, a copyable
 * user id, and a player-count label. Start fills the labels from the saved settings and launches
 * 21 database reads, one per game slot. Their callbacks add into playerCount and raise
 * gotAllPlayersAdded once all of them succeed, and Update then writes the label once.
 */
using Firebase.Database;
using Firebase.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    [SerializeField]
    private Text musicText;
    [SerializeField]
    private Text sfxText;
    [SerializeField]
    private Text referralValueText;
    [SerializeField]
    private Text totalPlayersText;

    private bool isMusicOn;
    private bool isSFXOn;
    /// <summary>
    /// Starts at 1, so the shown total is the sum of all slots plus one.
    /// </summary>
    private int playerCount = 1;
    /// <summary>
    /// Set by the last database callback and cleared by Update, so the label is written once per
    /// completed fetch.
    /// </summary>
    private bool gotAllPlayersAdded = false;

    private FirebaseManager firebaseManager;
    private MusicManager musicManager;

    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if(!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }
        else
        {
            referralValueText.text = firebaseManager.GetUserId();
        }

        musicManager = FindObjectOfType<MusicManager>();
        if(!musicManager)
        {
            Debug.LogError(gameObject + " couldn't find MusicManager");
        }

        isMusicOn = PlayerPrefsManager.GetMusicSetting();
        isSFXOn = PlayerPrefsManager.GetSFXSetting();

        musicText.text = (isMusicOn) ? "MUSIC ON" : "MUSIC OFF";
        sfxText.text = (isSFXOn) ? "SOUND ON" : "SOUND OFF";
        FetchTotalPlayers();
    }

    void Update()
    {
        if(gotAllPlayersAdded)
        {
            gotAllPlayersAdded = false;
            // Random.Range with int bounds excludes 50, giving 40 to 49. Example: slots summing to
            // 30 make playerCount 31, which is below 50, so a random value from 40 to 49 is shown;
            // from 50 up the sum itself is shown.
            int dummyPlayerCount = Random.Range(40,50);
            totalPlayersText.text = (playerCount < 50) ? (dummyPlayerCount + " players currently playing.") : playerCount + " players currently playing.";
        }
    }

    public void ToggleMusic()
    {
        isMusicOn = !isMusicOn;
        musicText.text = (isMusicOn) ? "MUSIC ON" : "MUSIC OFF";
        PlayerPrefsManager.SetMusicSetting(isMusicOn);
        musicManager.ToggleMusic();
    }

    public void ToggleSFX()
    {
        // No other object is notified; PlaySoundEffect reads the saved setting on every play, so
        // the change applies from the next effect.
        isSFXOn = !isSFXOn;
        sfxText.text = (isSFXOn) ? "SOUND ON" : "SOUND OFF";
        PlayerPrefsManager.SetSFXSetting(isSFXOn);
    }

    public void OnCopyReferralIdPress()
    {
        // Copy sends only the selected text to the clipboard, hence SelectAll first.
        TextEditor te = new TextEditor();
        te.text = referralValueText.text;
        te.SelectAll();
        te.Copy();
    }

    private void FetchTotalPlayers()
    {
        string dbPath = string.Empty;
        int gamesAdded = 0;
        for(int i = 0; i < 21; i++)
        {
            dbPath = "multigames/game" + i + "/playerCount";

            FirebaseDatabase
                .DefaultInstance
                .GetReference(dbPath)
                .GetValueAsync().ContinueWithOnMainThread(task =>
            {
                // A faulted read returns without counting, so gamesAdded never reaches 21 and the
                // label keeps whatever text it had.
                if (task.IsFaulted)
                {
                    return;
                }
                else if (task.IsCompleted)
                {
                    gamesAdded++;
                    playerCount += int.Parse(task.Result.Value.ToString());
                    
                    if(gamesAdded == 21)
                    {
                        gotAllPlayersAdded = true;
                    }
                }
            });
        }
    }

    public void OnClickTingoWebsiteLink()
    {
        Application.OpenURL("http://wordcardgame.example");
    }
}
