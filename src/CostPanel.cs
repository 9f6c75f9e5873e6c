/*
 * Shows one required item's icon and count, coloring the count by whether the inventory holds the
 * item and storing that result in hasItem for the build panel's click check.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CostPanel : MonoBehaviour
{
    [SerializeField] Image m_resource;
    [SerializeField] TextMeshProUGUI m_count;
    [SerializeField] Color m_hasItemColor = Color.white;
    [SerializeField] Color m_hasntItemColor = Color.red;
    
    public bool hasItem;
    public Item itemRef;

    public void UpdateUI()
    {
        if (itemRef == null) return;

        // Without an inventory the color and hasItem keep their previous values.
        if (Inventory.instance != null)
        {
            bool has = Inventory.instance.HasItem(itemRef);

            if (m_count != null)
                m_count.color = has ? m_hasItemColor : m_hasntItemColor;

            hasItem = has;
        }

        if (m_count != null)
            m_count.text = itemRef.count.ToString();

        if (m_resource != null && itemRef.data != null)
            m_resource.sprite = itemRef.data.icon;
        else
            Debug.LogWarning($"CostPanel: m_resource={m_resource}, itemRef.data={itemRef?.data}");
        
    }
}
