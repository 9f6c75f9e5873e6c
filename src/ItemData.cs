/*
 * An editor-created item definition holding display text, category and icon; other code identifies
 * it by its asset name.
 */
using UnityEngine;

// Base de creation d'asset ItemData
[CreateAssetMenu(fileName = "ItemData", menuName = "Data/ItemData")]
public class ItemData : ScriptableObject
{
    [Tooltip("For localization, do not use for identification")]
    public string displayName = "Unnamed Item";
    public ItemType type;
    public Sprite icon;
}
