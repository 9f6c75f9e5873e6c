/*
 * Scrolls the credits content upward at a fixed speed, resetting its height each time the menu is
 * enabled and calling the main menu's back action once it has scrolled far enough.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class CreditsMenu : MonoBehaviour
{
    [SerializeField] private float speed = 80f;
    [SerializeField] private RectTransform creditsContent; // Textes seuls
    private MainMenuManager mainMenuManager;

    private void Start()
    {
        mainMenuManager = FindAnyObjectByType<MainMenuManager>();
    }

    private void OnEnable()
    {
        // On recentre les crédits dans la scène à chaque activation du menu Crédits
        Vector3 pos = creditsContent.position;
        // This resets the world-space y, not the anchored y that Update tests against.
        pos.y = 0f;
        creditsContent.position = pos;
    }

    private void Update()
    {
        Vector3 pos = creditsContent.position;
        pos.y += speed * Time.deltaTime;
        creditsContent.position = pos;

        // The test compares the anchored y with the content height plus this panel's height, for
        // example 1200 + 600 = 1800. OnBackClicked is called on every frame while the test holds.
        if (creditsContent.anchoredPosition.y >= creditsContent.rect.height + GetComponent<RectTransform>().rect.height)
        {
            mainMenuManager.OnBackClicked();
        }
    }
}
