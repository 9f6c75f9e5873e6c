using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    private Animation splashAnimation;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        splashAnimation = GetComponent<Animation>();
    }

    // Update is called once per frame
    void Update()
    {
        // Loads MainMenu once the Animation on this object stops; an animation that never starts
        // loads it on the first frame.
        if(!splashAnimation.isPlaying)
        {
            SceneManager.LoadScene("MainMenu");
        }
    }
}
