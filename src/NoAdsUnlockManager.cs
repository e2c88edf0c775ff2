/*
 * Sets the remove-ads label and purchase button from the FirebaseManager flag at start, and marks
 * the purchase as done in the UI when PurchaseNoAds is called.
 */
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NoAdsUnlockManager : MonoBehaviour
{
    private FirebaseManager firebaseManager;
    [SerializeField] Text removeAdsText;
    [SerializeField] GameObject purchaseButton;

    void Start()
    {
        firebaseManager = FindObjectOfType<FirebaseManager>();
        if (!firebaseManager)
        {
            Debug.LogError(gameObject + " couldn't find FirebaseManager");
        }
        else
        {
            int noAds = firebaseManager.GetRemovedAds();
            Debug.LogWarning("hasRemovedAds " + noAds);
            // Zero means ads are still shown; any other value counts as purchased and locks the
            // button.
            if (noAds == 0)
            {
                removeAdsText.text = "Remove Ads\n $1.99";
            }
            else
            {
                removeAdsText.text = "Remove Ads\nPurchased";
                purchaseButton.GetComponent<Button>().interactable = false;
            }
        }
    }

    public void PurchaseNoAds()
    {
        // Only the label and the button change here.
        removeAdsText.text = "Remove Ads Purchased";
        purchaseButton.GetComponent<Button>().interactable = false;
    }
}
