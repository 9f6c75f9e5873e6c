/*
 * An item asset variant that adds a tool prefab and separate equipped and unequipped icons.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemToolData", menuName = "Data/ItemToolData")]
public class ItemToolData : ItemData
{
    public ItemTool toolPrefab;
	public Sprite iconEquipped;
	public Sprite iconUnequipped;
}
