/*
 * Fills the stats screen once at Start from FirebaseManager: five counters go into their labels
 * with fixed prefixes, and the player name is chosen by fallback. Without a FirebaseManager it
 * logs an error and leaves every label unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsManager : MonoBehaviour
{
    [SerializeField]
    private Text playerNameText;
    [SerializeField]
    private Text gamesPlayedText;
    [SerializeField]
    private Text gamesWonText;
    [SerializeField]
    private Text roundsWonText;
    [SerializeField]
    private Text gamesLostText;
    [SerializeField]
    private Text pointsEarnedText;

    private string playerUserId;
    private string playerName;
    private int gamesPlayed;
    private int gamesWon;
    private int gamesLost;
    private int roundsWon;
    private int pointsEarned;

    private FirebaseManager firebaseManager;

    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if(!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
            return;
        }

        gamesPlayed = firebaseManager.GetGamesPlayed();
        gamesWon = firebaseManager.GetGamesWon();
        gamesLost = firebaseManager.GetGamesLost();
        roundsWon = firebaseManager.GetRoundsWon();
        pointsEarned = firebaseManager.GetPointsWon();

        gamesPlayedText.text = "Games Played: " + gamesPlayed;
        gamesWonText.text = "Games Won: " + gamesWon;
        gamesLostText.text = "Games Lost: " + gamesLost;
        roundsWonText.text = "Rounds Won: " + roundsWon;
        pointsEarnedText.text = "Points Earned: " + pointsEarned;

   
        playerUserId = firebaseManager.GetUserId();
        playerName = string.Empty;

        // Name precedence: FacebookManager's first and last name when an instance exists, then the
        // FirebaseManager display name, then "Guest " followed by the user id. A Facebook name
        // that is only the joining space trims to empty and falls through. Example: with no
        // instance and an empty or whitespace display name, the label reads Guest plus the user
        // id.
        playerName = firebaseManager.GetDisplayName();
        if(FacebookManager.Instance != null)
        {
            playerName = FacebookManager.Instance.FirstName + " " + FacebookManager.Instance.LastName;
        }
        if(playerName == null || playerName.Trim().Length == 0)
        {
            playerName = firebaseManager.GetDisplayName();
        }
        if(playerName == null || playerName.Trim().Length == 0)
        {
            playerName = "Guest " + playerUserId;
        }
        playerNameText.text = playerName;
    }
}
