/*
 * Tracks which cells of a 5x5 card are daubed and detects completed patterns on it. Each call to
 * addDaubToWin marks one cell and then runs the line, column and diagonal checks. Any check that
 * finds a complete pattern calls processWinCondition, which ends the round once and logs the
 * player's time through the lobby manager. The other pattern checks (border, corners, full card
 * and two letter shapes) read the same grid. ResetForNextRound clears the grid and the ended flag
 * so that a later round can be won again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WinManager : MonoBehaviour
{
    private bool gameEnded = false;

    private TingoLobbyManager tingoLobbyManager;
    private LevelManager levelManager;
    private FirebaseManager firebaseManager;
    private CardManager cardManager;

    /// <summary>
    /// Grid of daubed cells indexed [x, y], with both indices 0 to 4; a cell stays true until
    /// ResetForNextRound.
    /// </summary>
    private bool[,] daubArray = new bool[5, 5];

    /// <summary>
    /// Each lookup only logs an error when nothing is found, so a missing lobby manager surfaces
    /// later as a null reference in processWinCondition.
    /// </summary>
    private void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager)
        {
            Debug.LogError($"{gameObject} couldn't find FirebaseManager");
        }

        levelManager = FindObjectOfType<LevelManager>();
        if (!levelManager)
        {
            Debug.LogError($"{gameObject} couldn't find LeveleManager");
        }

        cardManager = FindObjectOfType<CardManager>();
        if (!cardManager)
        {
            Debug.LogError($"{gameObject} couldn't find CardManager");
        }

        tingoLobbyManager = FindObjectOfType<TingoLobbyManager>();
        if (!tingoLobbyManager)
        {
            Debug.LogError($"{gameObject} couldn't find BCLobbyManager");
        }
    }

    void CheckForVerticalWin()
    {
        List<string> dummyArray = new List<string>();

        bool verticalMatch = false;

        // Each pass first acts on the result of the previous line, then tests the line at index i
        // with the first index fixed. For example, if every cell of i = 2 is daubed, the win fires
        // at the start of pass i = 3. A full line at i = 4 is caught only by the check after the
        // loop.
        for (int i = 0; i < 5; i++)
        {
            dummyArray.Clear();

            if (verticalMatch)
            {
                processWinCondition();
                break;
            }

            verticalMatch = true;
            for (int j = 0; j < 5; j++)
            {
                if (!daubArray[i, j])
                {
                    dummyArray.Add(string.Empty + i + "," + j);
                    verticalMatch = false;
                }
            }
        }

        if (verticalMatch)
        {
            processWinCondition();
        }
    }

    void CheckForHorizontalWin()
    {
        List<string> dummyArray = new List<string>();
        // Same scheme as the vertical check, but each line holds the second index fixed and walks
        // x from 0 to 4.
        bool horizontalMatch = false;

        /* Horizontal Check for 5x5 */
        for (int y = 0; y < 5; y++)
        {
            dummyArray.Clear();

            if (horizontalMatch)
            {
                processWinCondition();
                break;
            }

            horizontalMatch = true;
            for (int x = 0; x < 5; x++)
            {
                if (!daubArray[x, y])
                {
                    dummyArray.Add(string.Empty + x + "," + y);
                    horizontalMatch = false;
                }
            }
        }

        if (horizontalMatch)
        {
            processWinCondition();
        }
    }

    void CheckForDiagonalWin()
    {
        /* Diagonal Check for 5x5 */
        List<string> dummyArray = new List<string>();
        // The main diagonal is [0,0] to [4,4]; the else branch tests the other diagonal, where x +
        // y = 4.
        bool diagLR = true;
        for (int x = 0; x < 5; x++)
        {
            if (!daubArray[x, x])
            {
                dummyArray.Add(string.Empty + x + "," + x);
                diagLR = false;
            }
        }
        dummyArray.Clear();

        if (diagLR)
        {
            processWinCondition();
        }
        else
        {
            if (daubArray[0, 4] && daubArray[1, 3] && daubArray[2, 2] && daubArray[3, 1] && daubArray[4, 0])
            {
                processWinCondition();
            }
        }
    }

    void CheckForTWin()
    {
        if (daubArray[0, 0] && daubArray[1, 0] && daubArray[2, 0] && daubArray[3, 0] && daubArray[4, 0] &&
            daubArray[2, 1] && daubArray[2, 3] && daubArray[2, 4])
        {
            processWinCondition();
        }
    }

    void CheckForLWin()
    {
        if (daubArray[0, 0] && daubArray[0, 1] && daubArray[0, 2] && daubArray[0, 3] && daubArray[0, 4] &&
            daubArray[1, 4] && daubArray[2, 4] && daubArray[3, 4] && daubArray[4, 4])
        {
            processWinCondition();
        }
    }

    /// <summary>
    /// Requires all 16 edge cells of the grid.
    /// </summary>
    void CheckForSquareWin()
    {
        if (daubArray[0, 0] && daubArray[0, 1] && daubArray[0, 2] && daubArray[0, 3] && daubArray[0, 4] &&
            daubArray[1, 4] && daubArray[2, 4] && daubArray[3, 4] && daubArray[4, 4] &&
            daubArray[4, 3] && daubArray[4, 2] && daubArray[4, 1] && daubArray[4, 0] &&
            daubArray[3, 0] && daubArray[2, 0] && daubArray[1, 0])
        {
            processWinCondition();
        }
    }

    void CheckForCornerWin()
    {
        // Requires only the four corner cells, regardless of anything in between.
        if (daubArray[0, 0] && daubArray[0, 4] && daubArray[4, 0] && daubArray[4, 4])
        {
            processWinCondition();
        }
    }

    void CheckForBlackoutWin()
    {
        bool blackoutWin = true;
        // Requires all 25 cells, and both loops stop at the first unmarked cell.
        for (int x = 0; x < 5; x++)
        {
            for (int y = 0; y < 5; y++)
            {
                if (!daubArray[x, y])
                {
                    blackoutWin = false;
                    break;
                }
            }

            if (!blackoutWin)
            {
                break;
            }
        }

        if (blackoutWin)
        {
            processWinCondition();
        }

    }

    void processWinCondition()
    {
        // One daub can complete several patterns at once, so this flag keeps LogPlayerTime to a
        // single call per round.
        if (!gameEnded)
        {
            gameEnded = true;
            tingoLobbyManager.LogPlayerTime();
        }
    }

    public void addDaubToWin(int xPos, int yPos)
    {
        // xPos and yPos must each be within 0 to 4, or the array access throws.
        daubArray[xPos, yPos] = true;
        CheckForVerticalWin();
        CheckForHorizontalWin();
        CheckForDiagonalWin();
    }

    public void ResetForNextRound()
    {
        // Replacing the array clears every daub, and resetting the flag lets processWinCondition
        // fire again.
        daubArray = new bool[5, 5];
        gameEnded = false;
    }
}
