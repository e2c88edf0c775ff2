/*
 * Shows and hides four menu panels assigned in the Inspector, each through its own open and close
 * method called by UI events. The public games panel also drives the PartyPlayManager found at
 * start: opening it starts fetching lobby start times and running their countdown, and closing it
 * stops that countdown.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    [SerializeField] GameObject settingsMenu;
    [SerializeField] GameObject instructionsMenu;
    [SerializeField] GameObject publicMenu;
    [SerializeField] GameObject privateMenu;
    private PartyPlayManager partyPlayManager;

    void Start()
    {
        partyPlayManager = FindObjectOfType<PartyPlayManager>();

        if (!partyPlayManager)
        {
            Debug.LogError(gameObject + " couldn't find PartyPlayManager");
        }
    }

    public void OpenSettingsMenu()
    {
        settingsMenu.SetActive(true);
    }

    public void CloseSettingsMenu()
    {
        settingsMenu.SetActive(false);
    }

    public void OpenInstructionsMenu()
    {
        instructionsMenu.SetActive(true);
    }

    public void CloseInstructionsMenu()
    {
        instructionsMenu.SetActive(false);
    }

    public void OpenPublicGamesMenu()
    {
        publicMenu.SetActive(true);
        // The panel is made visible first, and the lobby data then arrives in the background while
        // the panel is already on screen.
        partyPlayManager.FetchPublicLobbies();
    }

    /// <summary>
    /// Hides the panel and stops the lobby countdown.
    /// </summary>
    public void ClosePublicGamesMenu()
    {
        publicMenu.SetActive(false);
        partyPlayManager.ClosePublicLobbyMenu();
    }

    public void OpenPrivateGamesMenu()
    {
        privateMenu.SetActive(true);
    }

    public void ClosePrivateGamesMenu()
    {
        privateMenu.SetActive(false);
    }
}
