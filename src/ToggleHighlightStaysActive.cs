/*
 * Keeps a separate image painted in the toggle's highlighted colour while it is on, and in its
 * normal colour while it is off. Awake listens for value changes and applies the current state
 * once, and OnDestroy removes the listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleHighlightStaysActive : MonoBehaviour
{
    [SerializeField]
    private Toggle m_toggle;

    [SerializeField]
    private Image m_imageKeepFocus;

    private void Reset()
    {
        m_toggle = GetComponent<Toggle>();
    }

    private void Awake()
    {
        m_toggle.onValueChanged.AddListener(OnToggleValueChanged);
        OnToggleValueChanged(m_toggle.isOn);
    }

    private void OnDestroy()
    {
        m_toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
    }

    private void OnToggleValueChanged(bool _isOn)
    {
        if (m_imageKeepFocus == null)
            return;

        m_imageKeepFocus.color = m_toggle.isOn
            ? m_toggle.colors.highlightedColor
            : m_toggle.colors.normalColor;
    }

    /// <summary>
    /// Force la couleur selon l'etat actuel (utile si le toggle est modifie par code).
    /// </summary>
    public void RefreshHighlight()
    {
        OnToggleValueChanged(m_toggle.isOn);
    }
}
