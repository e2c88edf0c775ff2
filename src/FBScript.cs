/*
 * Drives a Facebook login screen. A button starts a Facebook login that asks for email permission,
 * and the callback passes the resulting access token to FirebaseManager as either a normal or a
 * guest-linked credential. DealWithFBMenus then swaps the logged-in and guest panels, saves the
 * profile email and shows the profile picture. When FacebookManager has not loaded the email or
 * picture yet, it starts coroutines that check again each frame. A loading panel is shown before
 * each login and hidden on every callback path, and a separate refresh path renews the token and
 * stores it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class FBScript : MonoBehaviour
{
	public GameObject GuestLoggedIn;
    public GameObject FBLoggedIn;
	public GameObject FBProfilePic;
	
	[SerializeField] private GameObject loadingPanel;
	[SerializeField] private GameObject errorPanel;
	[SerializeField] private Text errorText;

	/// <summary>
	/// Looked up once in Start. The login callbacks and menu code use it without a null check, so
	/// the scene needs a FirebaseManager.
	/// </summary>
	private FirebaseManager firebaseManager;

	void Start()
	{
		firebaseManager = FindObjectOfType<FirebaseManager>();

		if(firebaseManager == null)
		{
			Debug.LogError(gameObject + " couldn\'t find FirebaseManager");
		}

		if(FacebookManager.Instance != null)
		{
			FacebookManager.Instance.InitFB();
		}

		// Shows the right panels for a session that is already logged in when the scene starts,
		// without waiting for a login click.
		DealWithFBMenus(FB.IsLoggedIn, false);
	}

	//setting login function to Facebook SDK
	public void FBlogin()
	{
		if(errorPanel)
		{
			errorPanel.SetActive(false);
			// Clears the previous message so an old error is not shown during a new attempt.
			errorText.text = string.Empty;
		}

		DisplayLoadingSpinner();
		List<string> permissions = new List<string>();
		permissions.Add("email");
		FB.LogInWithReadPermissions(permissions, AuthCallBack);
	}

	/// <summary>
	/// Differs from FBlogin only in the callback, which sends the token through the guest
	/// credential path.
	/// </summary>
	public void FBGuestLogin()
	{
		if(errorPanel)
		{
			errorPanel.SetActive(false);
			errorText.text = string.Empty;
		}

		DisplayLoadingSpinner();
		List<string> permissions = new List<string>();
		permissions.Add("email");
		FB.LogInWithReadPermissions(permissions, GuestAuthCallBack);
	}

	//handle the result
	void AuthCallBack(ILoginResult result)
	{
		if(result.Error != null)
		{
			Debug.LogError("SignInWithCredentialAsync encountered an error: " + result.Error);
			if(errorPanel)
			{
				errorPanel.SetActive(true);
				errorText.text = "There was an error logging in to Facebook. Try clearing the cache and then try again.";
			}
			HideLoadingPanel();
			// A failed login also clears the stored token.
			PlayerPrefsManager.ClearFBAccessToken();
			return;
		}

		if(FB.IsLoggedIn)
		{
			FacebookManager.Instance.IsLoggedIn = true;
			FacebookManager.Instance.GetProfile();
			// Concatenating with string.Empty gives an empty string instead of null when
			// TokenString is null.
			FacebookManager.Instance.AccessToken = string.Empty + AccessToken.CurrentAccessToken.TokenString;
			firebaseManager.UseFBCredentialWithFirebase(FacebookManager.Instance.AccessToken);
			Debug.LogWarning("FB is logged in");
		}
		else
		{
			Debug.LogWarning("FB is not logged in");
		}

		DealWithFBMenus(FB.IsLoggedIn, false);
	}

	void GuestAuthCallBack(ILoginResult result)
	{
		if(result.Error != null)
		{
			if(errorPanel)
			{
				errorPanel.SetActive(true);
				errorText.text = "There was an error logging in to Facebook. Try clearing the cache and then try again.";
			}
			HideLoadingPanel();
			PlayerPrefsManager.ClearFBAccessToken();
			Debug.LogError("SignInWithCredentialAsync encountered an error: " + result.Error);
			return;
		}

		if(FB.IsLoggedIn)
		{
			FacebookManager.Instance.IsLoggedIn = true;
			FacebookManager.Instance.GetProfile();
			FacebookManager.Instance.AccessToken = string.Empty + AccessToken.CurrentAccessToken.TokenString;
			firebaseManager.UseGuestFBCredentialWithFirebase(FacebookManager.Instance.AccessToken);
			Debug.LogWarning("Guest FB is logged in");
		}
		else
		{
			Debug.LogWarning("Guest FB is not logged in");
		}

		// Passing true shows the Facebook panel and hides the guest panel even when FB.IsLoggedIn
		// is false.
		DealWithFBMenus(FB.IsLoggedIn, true);
	}

	//deal with FB menus once they have logged or not
	void DealWithFBMenus(bool isLoggedIn, bool wasGuestLinked)
	{
		HideLoadingPanel();
		// Either flag switches to the Facebook panel. The profile work below needs an actual
		// login.
		if(wasGuestLinked || isLoggedIn)
		{
			if(FBLoggedIn)
				FBLoggedIn.SetActive (true);

			if(GuestLoggedIn)
				GuestLoggedIn.SetActive (false);
		}

		if(isLoggedIn)
		{
			if(FacebookManager.Instance.ProfileEmail != null)
			{
				firebaseManager.SaveEmailToDB(FacebookManager.Instance.ProfileEmail);
			}
			else
			{
				// Polls until FacebookManager has the email, then saves it.
				StartCoroutine("WaitForProfileEmail");
			}

			if(FacebookManager.Instance.ProfilePic != null)
			{
				if(FBProfilePic)
				{
					Image profilePic = FBProfilePic.GetComponent<Image>();
					profilePic.sprite = FacebookManager.Instance.ProfilePic;
				}
			}
			else
			{
				// WaitForProfilePic calls this method again once the picture exists, and that call
				// takes the sprite branch.
				StartCoroutine("WaitForProfilePic");
			}
		}
		// if they logged out
		else if(FBLoggedIn && GuestLoggedIn)
		{
			if(FBLoggedIn)
				FBLoggedIn.SetActive(false);
			
			if(GuestLoggedIn)
				GuestLoggedIn.SetActive(true);
		}
	}

	private void DisplayLoadingSpinner()
	{
		if(!loadingPanel)
		{
			loadingPanel = GameObject.FindGameObjectWithTag("LoadingPanel");
		}
		if(loadingPanel)
		{
			loadingPanel.SetActive(true);
		}
	}

	private void HideLoadingPanel()
	{
		if(!loadingPanel)
		{
			// FindGameObjectWithTag throws if the tag is not defined. In that case the error is
			// logged and hiding is skipped.
			try
			{
				loadingPanel = GameObject.FindGameObjectWithTag("LoadingPanel");
			}
			catch(System.Exception e)
			{
				Debug.LogWarning("There was an error finding Loading panel: " + e);
			}
		}
		if(loadingPanel)
		{
			loadingPanel.SetActive(false);
		}
	}

	private IEnumerator WaitForProfileEmail()
	{
		// Checks once per frame with no timeout, so it runs until the email appears or the object
		// is destroyed.
		while (FacebookManager.Instance.ProfileEmail == null)
		{
			yield return null;
		}
		firebaseManager.SaveEmailToDB(FacebookManager.Instance.ProfileEmail);
	}
	private IEnumerator WaitForProfilePic()
	{
		while (FacebookManager.Instance.ProfilePic == null)
		{
			yield return null;
		}

		// Calls the menu logic again with wasGuestLinked false, so only the current login state
		// decides which panels are shown.
		DealWithFBMenus(FacebookManager.Instance.IsLoggedIn, false);
	}

	//Share
	public void Share()
	{
		FacebookManager.Instance.Share();
	}

	//Invite
	public void Invite()
	{
		FacebookManager.Instance.Invite();
	}

	public void RefreshFBAccessToken()
	{
		FB.Mobile.RefreshCurrentAccessToken(RefreshCallback);
	}

	private void RefreshCallback(IAccessTokenRefreshResult result)
	{
		// The new token is kept only when the refresh succeeded while still logged in; both the
		// in-memory and stored copies are updated.
		if (FB.IsLoggedIn && result.Error == null)
		{
			Debug.Log("Refresh Callback new expiration time: " + result.AccessToken.ExpirationTime.ToString());
			FacebookManager.Instance.AccessToken = string.Empty + result.AccessToken.TokenString;
			PlayerPrefsManager.SetFBAccessToken(result.AccessToken.TokenString);
		}
	}
}
