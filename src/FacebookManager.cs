/*
 * Wraps the Facebook SDK calls the game makes: initialising it once, fetching the profile, sharing
 * a link, inviting friends and logging out. Each request returns at once. Its callback later fills
 * a public field or logs the outcome, so other scripts see the results only after the callbacks
 * have run.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Holds the Facebook session and profile for every scene: the first instance claims Instance
/// and lives across scene loads, and every later copy destroys itself.
/// </summary>
public class FacebookManager : MonoBehaviour
{
    public static FacebookManager Instance;

    public bool IsLoggedIn;
    public string AccessToken;
    public string FirstName;
    public string LastName;
    public string ProfileEmail;
    public Sprite ProfilePic;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitFB();
        }
        else
        {
            // DestroyImmediate removes the copy within Awake rather than at the end of the frame,
            // and the copy never calls InitFB.
            DestroyImmediate(gameObject);
        }
    }

    public void InitFB()
    {
        // When the SDK is already initialised, OnInitComplete is not called again and IsLoggedIn
        // keeps its current value.
        if (!FB.IsInitialized)
        {
            FB.Init(OnInitComplete);
        }
    }

    private void OnInitComplete()
    {
        if (!FB.IsInitialized)
        {
            Debug.LogError("Failed to initialize the Facebook SDK");
            return;
        }
        // IsLoggedIn is copied once here; afterwards only LogOut changes it within this class.
        IsLoggedIn = FB.IsLoggedIn;
    }

    /// <summary>
    /// The name, email and picture arrive later, each through its own callback; until then they
    /// stay null, which FBScript waits on.
    /// </summary>
    public void GetProfile()
    {
        FB.API("/me?fields=first_name,last_name,email", HttpMethod.GET, ProfileCallback);
        FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, ProfilePicCallback);
    }

    private void ProfileCallback(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("There was an error getting the Facebook profile: " + result.Error);
            return;
        }

        IDictionary<string, object> profile = result.ResultDictionary;
        object value;
        // A missing name becomes an empty string but a missing email becomes null, so null shows
        // no email was given. On an error all three keep their earlier values.
        FirstName = profile.TryGetValue("first_name", out value) ? value.ToString() : string.Empty;
        LastName = profile.TryGetValue("last_name", out value) ? value.ToString() : string.Empty;
        ProfileEmail = profile.TryGetValue("email", out value) ? value.ToString() : null;
    }

    private void ProfilePicCallback(IGraphResult result)
    {
        if (result.Error != null || result.Texture == null)
        {
            Debug.LogError("There was an error getting the Facebook profile picture: " + result.Error);
            return;
        }

        // The sprite spans the whole texture, 0,0 to 128,128 for the picture asked for above, and
        // new Vector2() puts its pivot at the bottom-left corner.
        ProfilePic = Sprite.Create(result.Texture, new Rect(0, 0, result.Texture.width, result.Texture.height), new Vector2());
    }

    public void Share()
    {
        FB.ShareLink(new Uri("http://wordcardgame.example"), callback: ShareCallback);
    }

    private void ShareCallback(IShareResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("Sharing failed: " + result.Error);
        }
        else
        {
            Debug.Log("Shared with post id " + result.PostId);
        }
    }

    public void Invite()
    {
        FB.AppRequest("Come and race me to a full row of words!", title: "Invite your friends to play", callback: InviteCallback);
    }

    private void InviteCallback(IAppRequestResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("The invite failed: " + result.Error);
        }
        else
        {
            Debug.Log("Invite sent with request id " + result.RequestID);
        }
    }

    /// <summary>
    /// Logs out of Facebook and forgets the session and the profile.
    /// </summary>
    public void LogOut()
    {
        FB.LogOut();
        IsLoggedIn = false;
        AccessToken = null;
        FirstName = null;
        LastName = null;
        ProfileEmail = null;
        ProfilePic = null;
    }
}
