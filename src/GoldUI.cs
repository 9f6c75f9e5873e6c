/*
 * Shows the gold total as text such as "120 gold", rewritten on each gold-change event and
 * listening only while the component is enabled.
 */
using TMPro;
using UnityEngine;

public class GoldUI : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private TextMeshProUGUI goldText;

    private void OnEnable()
    {
        GameEventsManager.instance.goldEvents.onGoldChange += GoldChange;
    }
    private void OnDisable()
    {
        GameEventsManager.instance.goldEvents.onGoldChange -= GoldChange;
    }
    
    private void GoldChange(int gold)
    {
        goldText.text = gold + " gold"; 
    }
}
