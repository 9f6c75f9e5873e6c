using Mirror;
using TMPro;
using UnityEngine;

public class InteractionLabel : MonoBehaviour
{
    IInteractable interactable;
    private TextMeshProUGUI text;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Look in the parent first so a label placed as a child finds the interactable it
        // describes.
        interactable = GetComponentInParent<IInteractable>() ?? GetComponent<IInteractable>();
        text = GetComponentInChildren<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!NetworkClient.active)
        {
            return;
        }

        if (NetworkClient.localPlayer == null)
        {
            return;
        }

        var player = NetworkClient.localPlayer.gameObject.GetComponent<Player>();

        if (player == null)
        {
            return;
        }

        // Refresh every frame because the text depends on the local player.
        text.text = this.interactable.GetLabel(player);
    }
}
