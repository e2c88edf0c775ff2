/*
 * Static wrappers that save and read the player's local preferences and identifiers in Unity
 * PlayerPrefs, each under a fixed key. Booleans are stored as ints, 1 for on and 0 for off, and a
 * missing key reads as on. Counters and the game-play type are plain ints, while the guest id,
 * access token and game name are plain strings. Every method is static, so callers use the class
 * without an instance.
 */
using UnityEngine;

public class PlayerPrefsManager : MonoBehaviour
{
    /// <summary>
    /// These key strings identify each stored value; changing one leaves data already saved under
    /// the old key unread.
    /// </summary>
    private const string GUEST_LOGIN_ID = "guest_login_id";
    private const string FB_ACCESS_TOKEN = "fb_login_id";
    private const string IS_MUSIC_ON = "is_music_on";
    private const string IS_SFX_ON = "is_sfx_on";
    private const string LEVELS_PLAYED_COUNT = "levels_played_count";
    private const string GAME_NAME = "game_name";
    private const string PARTY_PLAY = "party_play";

    public static void SetGuestUserId(string userId)
    {
        PlayerPrefs.SetString(GUEST_LOGIN_ID, userId);
    }

    public static string GetGuestUserId()
    {
        return PlayerPrefs.GetString(GUEST_LOGIN_ID);
    }

    public static void ClearGuestUserId()
    {
        PlayerPrefs.DeleteKey(GUEST_LOGIN_ID);
    }

    public static void SetFBAccessToken(string accessToken)
    {
        PlayerPrefs.SetString(FB_ACCESS_TOKEN, accessToken);
    }

    public static string GetFBAccessToken()
    {
        return PlayerPrefs.GetString(FB_ACCESS_TOKEN, string.Empty);
    }

    public static void ClearFBAccessToken()
    {
        PlayerPrefs.DeleteKey(FB_ACCESS_TOKEN);
    }

    public static void SetMusicSetting(bool isMusicOn)
    {
        int isMusicOnValue = (isMusicOn ? 1 : 0);
        PlayerPrefs.SetInt(IS_MUSIC_ON, isMusicOnValue);
    }

    public static bool GetMusicSetting()
    {
        // -1 is the default for an absent key, so a first launch reads as on; only a stored 1 or a
        // missing key gives true, so 0 or any other value such as 2 reads as off.
        int resultNumber = PlayerPrefs.GetInt(IS_MUSIC_ON, -1);

        bool result = (resultNumber == 1 || resultNumber == -1);

        return result;
    }

    public static void SetSFXSetting(bool isSFXOn)
    {
        int isSFXOnValue = (isSFXOn ? 1 : 0);
        PlayerPrefs.SetInt(IS_SFX_ON, isSFXOnValue);
    }

    public static bool GetSFXSetting()
    {
        int resultNumber = PlayerPrefs.GetInt(IS_SFX_ON, -1);

        bool result = (resultNumber == 1 || resultNumber == -1);

        return result;
    }

    public static void SetGamesPlayed(int gamesPlayed)
    {
        PlayerPrefs.SetInt(LEVELS_PLAYED_COUNT, gamesPlayed);
    }

    public static int GetGamesPlayed()
    {
        // Returns 0 when no count has been saved yet.
        return PlayerPrefs.GetInt(LEVELS_PLAYED_COUNT);
    }

    public static void SetGameName(string gameName)
    {
        PlayerPrefs.SetString(GAME_NAME, gameName);
    }

    public static string GetGameName()
    {
        return PlayerPrefs.GetString(GAME_NAME);
    }

    public static void SetPartyGame(int gamePlayType)
    {
        PlayerPrefs.SetInt(PARTY_PLAY, gamePlayType);
    }

    public static int GetPartyGame()
    {
        return PlayerPrefs.GetInt(PARTY_PLAY);
    }
}
