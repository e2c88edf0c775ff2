/*
 * Keeps one signed-in Firebase user for the whole game and caches that user's counters from the
 * database. The surviving instance's Start gets the auth and database handles, then either signs
 * in a guest or reads the current user's record. Later calls switch to a Facebook user, link the
 * guest to Facebook, or sign out and back in as a guest. Getters return the cached counters, which
 * stay 0 until a read finishes; updates change the cache and write under users/<userId>.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Signs the player in (as a guest, or with Facebook) and keeps the player's record from
/// users/&lt;userId&gt; in the database. Like MusicManager, the first instance lives across scene
/// loads and every later copy destroys itself.
/// </summary>
public class FirebaseManager : MonoBehaviour
{
    /// <summary>
    /// Static and never cleared, so it outlives scene loads; unlike FacebookManager, no instance is
    /// exposed to other scripts.
    /// </summary>
    static bool spawned;

    private FirebaseAuth auth;
    private FirebaseUser user;
    private DatabaseReference mDatabaseRef;

    private int removedAds;
    private int gamesPlayed;
    private int gamesWon;
    private int gamesLost;
    private int roundsWon;
    private int pointsWon;

    void Awake()
    {
        if (!spawned)
        {
            spawned = true;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Runs only on the surviving instance, as copies are destroyed in Awake before Start. The
    /// handles are fetched here, so every method using auth or mDatabaseRef needs Start to have
    /// run.
    /// </summary>
    void Start()
    {
        auth = FirebaseAuth.DefaultInstance;
        mDatabaseRef = FirebaseDatabase.DefaultInstance.RootReference;
        user = auth.CurrentUser;

        if (user == null)
        {
            SignInAsGuest(null);
        }
        else
        {
            ReadPlayerRecord();
        }
    }

    /// <summary>
    /// The guest's id is kept in PlayerPrefs; once the sign-in is done the record is read and
    /// onSignedIn, if any, is called.
    /// </summary>
    private void SignInAsGuest(Action onSignedIn)
    {
        auth.SignInAnonymouslyAsync().ContinueWithOnMainThread(task =>
        {
            if (HasFailed(task, "SignInAnonymouslyAsync"))
            {
                return;
            }

            user = task.Result;
            PlayerPrefsManager.SetGuestUserId(user.UserId);
            ReadPlayerRecord();
            // The record read is only started, so onSignedIn runs before the counters arrive. On a
            // failed sign-in neither happens, and user keeps its earlier value.
            if (onSignedIn != null)
            {
                onSignedIn();
            }
        });
    }

    private bool HasFailed(Task task, string operation)
    {
        // A cancelled task counts as failed too; its Exception can be null, which logs as nothing.
        if (task.IsFaulted || task.IsCanceled)
        {
            Debug.LogError(operation + " encountered an error: " + task.Exception);
            return true;
        }
        return false;
    }

    private void ReadPlayerRecord()
    {
        FirebaseDatabase.DefaultInstance
            .GetReference("users/" + user.UserId)
            .GetValueAsync().ContinueWith(task =>
            {
                if (HasFailed(task, "Reading the player's record"))
                {
                    return;
                }

                // A user with no record gives a Value that is not a dictionary, so the cast yields
                // null and every counter reads as 0.
                IDictionary<string, object> record = task.Result.Value as IDictionary<string, object>;
                removedAds = ReadRecordValue(record, "removedAds");
                gamesPlayed = ReadRecordValue(record, "gamesPlayed");
                gamesWon = ReadRecordValue(record, "gamesWon");
                gamesLost = ReadRecordValue(record, "gamesLost");
                roundsWon = ReadRecordValue(record, "roundsWon");
                pointsWon = ReadRecordValue(record, "pointsWon");
            });
    }

    private int ReadRecordValue(IDictionary<string, object> record, string key)
    {
        // Convert.ToInt32 accepts a stored number of any numeric type; one outside the int range
        // throws.
        return (record != null && record.ContainsKey(key)) ? Convert.ToInt32(record[key]) : 0;
    }

    public string GetUserId()
    {
        // Null until a sign-in finishes, and again between UserLogout and the new guest sign-in.
        return (user != null) ? user.UserId : null;
    }

    public string GetDisplayName()
    {
        return (user != null) ? user.DisplayName : null;
    }

    public void UpdateDisplayName(string displayName)
    {
        // Needs a signed-in user; a failure is only logged.
        user.UpdateUserProfileAsync(new UserProfile { DisplayName = displayName }).ContinueWith(task => HasFailed(task, "UpdateUserProfileAsync"));
    }

    public void UseFBCredentialWithFirebase(string accessToken)
    {
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);
        auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            if (HasFailed(task, "SignInWithCredentialAsync"))
            {
                return;
            }

            // The Facebook user replaces the guest, so that user's own record is read.
            user = task.Result;
            PlayerPrefsManager.SetFBAccessToken(accessToken);
            ReadPlayerRecord();
        });
    }

    /// <summary>
    /// Links the guest to the Facebook account, so the user id and record stay the same.
    /// </summary>
    public void UseGuestFBCredentialWithFirebase(string accessToken)
    {
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);
        user.LinkWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            if (HasFailed(task, "LinkWithCredentialAsync"))
            {
                return;
            }

            // Linking keeps the same user id, so the cached counters still apply and are not read
            // again.
            user = task.Result;
            PlayerPrefsManager.SetFBAccessToken(accessToken);
            PlayerPrefsManager.ClearGuestUserId();
        });
    }

    public void SaveEmailToDB(string email)
    {
        // Needs a signed-in user, and writes only this child, leaving the rest of the record as it
        // is.
        mDatabaseRef.Child("users").Child(user.UserId).Child("email").SetValueAsync(email);
    }

    public void SavePushNotificationTokenToDB(string token)
    {
        mDatabaseRef.Child("users").Child(user.UserId).Child("pushNotificationToken").SetValueAsync(token);
    }

    /// <summary>
    /// Signs out of Firebase and Facebook, then back in as a new guest, and reloads the main menu
    /// so it shows the guest.
    /// </summary>
    public void UserLogout()
    {
        auth.SignOut();
        user = null;
        if (FacebookManager.Instance != null)
        {
            FacebookManager.Instance.LogOut();
        }
        PlayerPrefsManager.ClearFBAccessToken();
        // The main menu reloads only after the new guest sign-in succeeds.
        SignInAsGuest(() => SceneManager.LoadScene("01 Main Menu"));
    }

    public int GetRemovedAds()
    {
        return removedAds;
    }

    public void UpdateRemovedAds()
    {
        // GetRemovedAds returns 1 from here on.
        removedAds = 1;
        mDatabaseRef.Child("users").Child(user.UserId).Child("removedAds").SetValueAsync(removedAds);
    }

    /// <summary>
    /// Called once at the end of each game: adds the game and the given counts to the record.
    /// </summary>
    public void UpdateLeaderBoardRecord(string playerName, int gamesWon, int gamesLost, int roundsWon, int points)
    {
        // Adds onto the cached totals and writes each as its own child: with 3 games won cached, a
        // call with gamesWon 1 writes 4. The parameters share the fields' names, hence this.
        gamesPlayed++;
        this.gamesWon += gamesWon;
        this.gamesLost += gamesLost;
        this.roundsWon += roundsWon;
        pointsWon += points;

        DatabaseReference record = mDatabaseRef.Child("users").Child(user.UserId);
        record.Child("name").SetValueAsync(playerName);
        record.Child("gamesPlayed").SetValueAsync(gamesPlayed);
        record.Child("gamesWon").SetValueAsync(this.gamesWon);
        record.Child("gamesLost").SetValueAsync(this.gamesLost);
        record.Child("roundsWon").SetValueAsync(this.roundsWon);
        record.Child("pointsWon").SetValueAsync(pointsWon);
    }

    public int GetGamesPlayed()
    {
        return gamesPlayed;
    }

    public int GetGamesWon()
    {
        return gamesWon;
    }

    public int GetGamesLost()
    {
        return gamesLost;
    }

    public int GetRoundsWon()
    {
        return roundsWon;
    }

    public int GetPointsWon()
    {
        return pointsWon;
    }
}
