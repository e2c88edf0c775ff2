/*
 * Links an InputField to CardManager: while the listener is attached, every change to the field's
 * text is split on spaces and passed to BlockCardNumber. The other public methods clear, focus,
 * unfocus or hide the field, and attach or detach the listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextInputManager : MonoBehaviour
{
    private CardManager cardManager;

    [SerializeField]
    private InputField inputField;

    void Start()
    {
        cardManager = FindObjectOfType<CardManager>();
        if(!cardManager)
        {
            Debug.LogError(gameObject + " couldn't find CardManager");
        }
    }

    private void ProcessValueChanged(string userInput)
    {
        // Consecutive or trailing spaces produce empty entries; for example "3  7" yields "3", "",
        // "7".
        string[] cardNumberArray = userInput.Split(new char[] { ' ' });
        cardManager.BlockCardNumber(cardNumberArray);
    }

    public void ClearTextInput()
    {
        inputField.text = null;
    }

    public void ActivateTextInput()
    {
        inputField.ActivateInputField();
    }
    
    public void DeactivateTextInput()
    {
        inputField.DeactivateInputField();
    }

    public void ActivateTextListener()
    {
        inputField.onValueChanged.AddListener(ProcessValueChanged);
    }

    public void DeactivateTextListener()
    {
        inputField.onValueChanged.RemoveListener(ProcessValueChanged);
    }

    public void ToggleSpectatorMode(bool spectatorMode)
    {
        inputField.gameObject.SetActive(!spectatorMode);
    }
}
