/*
 * Forwards a logout request to the FirebaseManager it finds in the scene at start, so a UI event
 * can sign the user out through this component.
 */
using UnityEngine;

public class Logout : MonoBehaviour
{
    private FirebaseManager firebaseManager;

    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();

        if (!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }
    }

    public void UserLogout()
    {
        firebaseManager.UserLogout();
    }
}
