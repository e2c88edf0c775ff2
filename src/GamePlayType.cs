/// <summary>
/// Stored through PlayerPrefsManager.SetPartyGame; TingoLobbyManager reads 1 as a public game.
/// </summary>
public enum GamePlayType
{
    Private = 0,
    Public = 1
}
