/*
 * Shows one build option's name, icon and one cost panel per item in its cost list. Clicking it
 * selects that build in the building manager and closes the menu, but only if every cost panel
 * reports its item as held.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildPanel : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI m_nameText;
    [SerializeField] Image m_icon;
    [SerializeField] GameObject m_costPanelPrefab;
    [SerializeField] VerticalLayoutGroup m_group;

    List<CostPanel> m_costs = new List<CostPanel>();
    BuildData m_buildData;

    public BuildData GetBuildData() => m_buildData;

    public void SetBuildData(BuildData _buildData)
    {
        m_buildData = _buildData;
        UpdateUI();
    }
    
    public void UpdateUI()
    {
        m_nameText.text = m_buildData.buildName;
        m_icon.sprite = m_buildData.sprite;

        // Walks backwards so removing an entry does not skip the next one; cost panels whose item
        // is no longer in the cost list are destroyed.
        for (int i = m_costs.Count - 1; i >= 0; i--)
        {
            // Items are matched by reference, so an equal but separate item instance counts as
            // removed and gets a fresh panel.
            if (m_buildData.costList.Find(item => item == m_costs[i].itemRef) == null)
            {
                Destroy(m_costs[i].gameObject);
                m_costs.Remove(m_costs[i]);
            }
        }

        foreach (Item item in m_buildData.costList)
        {
            CostPanel existing = m_costs.Find(slot => slot.itemRef == item);

            if (existing)
            {
                existing.UpdateUI();
            }
            else
            {
                GameObject go = Instantiate(m_costPanelPrefab, m_group.transform);
                CostPanel panel = go.GetComponent<CostPanel>();
                panel.itemRef = item;
                panel.UpdateUI();
                m_costs.Add(panel);
            }
        }
    }

    public void Click()
    {
        print("Click on " + m_buildData.buildName);

        // One cost panel without its item ends the click; with no cost panels the check passes.
        foreach (CostPanel costPanel in m_costs)
        {
            // hasItem is only as current as that panel's last UpdateUI call.
            if (!costPanel.hasItem) return;
        }
        
        BuildingManager bm = Object.FindFirstObjectByType<BuildingManager>();

        if (bm != null)
        {
            bm.SelectBuild(m_buildData);
            bm.CloseMenu();
        }
    }
}
