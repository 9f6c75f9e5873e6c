using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
/// <summary>
/// Binds the first child input field and button found, so the prefab must hold exactly the intended
/// ones.
/// </summary>
public class PlayerNameInput : MonoBehaviour
{
    private TMP_InputField inputField;
    private Button randomizeButton;

    void Start()
    {
        // get component in the child
        inputField = GetComponentInChildren<TMP_InputField>();

        inputField.onValueChanged.AddListener(OnTextChanged);
        // Each typed character passes through OnValidateInput before it reaches the text.
        inputField.onValidateInput = OnValidateInput;
        // Setting text after the listener is attached writes the loaded name straight back into
        // settings.
        inputField.text = SaveManager.Settings.playerName;

        //get button in child
        randomizeButton = GetComponentInChildren<Button>();
        randomizeButton.onClick.AddListener(SetRandomUsername);
    }

    private void OnDestroy()
    {
        inputField.onValueChanged.RemoveListener(OnTextChanged);
        randomizeButton.onClick.RemoveListener(SetRandomUsername);
    }

    private void OnTextChanged(string text)
    {
        SaveManager.Settings.playerName = text;
        SaveManager.Instance.WriteSettingsToFile();
    }

    /// <summary>
    /// Returning '\0' drops the character, so at MAX_NAME_LENGTH every further keystroke is
    /// refused.
    /// </summary>
    private char OnValidateInput(string text, int charIndex, char addedChar)
    {
        // Block input if name is too long
        if (text.Length >= LobbyAuthenticator.MAX_NAME_LENGTH)
            return '\0'; // return null character to block input

        // Block input if adding character is not alphanumeric/comma/space
        if (!IsAlphaNumeric(addedChar.ToString()))
            return '\0'; // return null character to block input

        // Allow input
        return addedChar;
    }

    private bool IsAlphaNumeric(string strToCheck)
    {
        Regex reg_ex = new Regex("^[a-zA-Z0-9\\s,]*$"); // allows alphanumeric, spaces, and commas
        return reg_ex.IsMatch(strToCheck);
    }

    /// <summary>
    /// Writes the name into settings directly, and again through OnTextChanged when the text is
    /// set.
    /// </summary>
    private void SetRandomUsername()
    {
        string randomName = SaveManager.RANDOM_PLAYER_NAMES[Random.Range(0, SaveManager.RANDOM_PLAYER_NAMES.Count)];
        SaveManager.Settings.playerName = randomName;
        inputField.text = randomName;
    }
}
