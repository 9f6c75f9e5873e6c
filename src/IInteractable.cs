/*
 * Contract for objects a Player can interact with; long interaction and labels have defaults.
 */
using UnityEngine;

public interface IInteractable
{
    void Interact(Player player);

    public void LongInteract(Player player)
    {
    }

    public string GetLabel(Player player)
    {
        return "Interact"; // valeur par défaut
    }
}
