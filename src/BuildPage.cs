/*
 * Keeps a grid of build panels in step with the building manager's list of build data. It rebuilds
 * the grid when the page is enabled and again on each inventory update while enabled. Panels are
 * reused when their build data matches an entry, and new ones are made from the prefab, so each
 * build data gets one panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildPage : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GridLayoutGroup grid;
    [SerializeField] private GameObject buildPanelPrefab;
    
    List<BuildPanel> m_buildPanels = new List<BuildPanel>();

    void OnEnable()
    {
        // Without an inventory instance nothing is subscribed and the grid is not filled until the
        // next enable.
        if (Inventory.instance == null) return;

        Inventory.instance.OnInventoryUpdate += UpdateGrid;
        UpdateGrid();
    }

    void OnDisable()
    {
        if (Inventory.instance == null) return;
        Inventory.instance.OnInventoryUpdate -= UpdateGrid;
    }
    
    public void UpdateGrid()
    {
        BuildingManager bm = Object.FindFirstObjectByType<BuildingManager>();
        if (bm == null) return;

        foreach (Transform child in grid.transform)
        {
            BuildPanel panel = child.GetComponent<BuildPanel>();
            // Children holding a panel that the list does not track are destroyed; children
            // without a panel component are left in place.
            if (panel != null && !m_buildPanels.Contains(panel))
                Destroy(child.gameObject);
        }
        
        // Panels destroyed elsewhere compare equal to null, so dropping them keeps the Find below
        // from matching a dead panel.
        m_buildPanels.RemoveAll(panel => panel == null);

        foreach (BuildData data in bm.buildDatas)
        {
            BuildPanel existing = m_buildPanels.Find(p => p != null && p.GetBuildData() == data);

            if (existing != null)
            {
                existing.gameObject.SetActive(true);
                existing.UpdateUI();
            }
            else
            {
                GameObject go = Instantiate(buildPanelPrefab, grid.transform);
                BuildPanel panel = go.GetComponent<BuildPanel>();
                panel.SetBuildData(data);
                panel.UpdateUI();
                m_buildPanels.Add(panel);
            }
        }
    }
}
