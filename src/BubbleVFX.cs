/*
 * Turns a bubble particle effect on while the Player component on the same object is deeper than
 * -3 and off otherwise. It switches only when the state changes, so each transition logs once
 * rather than every frame.
 */
using Mirror;
using UnityEngine;

public class BubbleVFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem particule;

    private Player player;
    // Start is called before the first frame update
    void Start()
    {
        particule.gameObject.SetActive(false);

        player = GetComponent<Player>();
    }

    // Update is called once per frame
    void Update()
    {
        // A depth of exactly -3 counts as not deep enough, so the effect is off there.
        if(player.depth < -3f)
        {
            if (!particule.gameObject.activeInHierarchy)
            {
                particule.gameObject.SetActive(true);
                Debug.Log("enable bubble");
            }
        } else if (particule.gameObject.activeInHierarchy)
        {
            particule.gameObject.SetActive(false);
            Debug.Log("disable bubble");
        }
    }
}
