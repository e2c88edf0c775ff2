/// <summary>
/// Stored through PlayerPrefsManager.SetPartyGame; TingoLobbyManager reads it back through GetPartyGame.
/// </summary>
public enum GamePlayType
{
    Private = 0,
    Public = 1
}
