/*
 * Serializable pairing of a prefab with an input action name and composite part.
 */
using UnityEngine;

[System.Serializable]
public class ControlBinding
{
    public GameObject prefab;
    public string actionName;
    public string compositePartName;

    [HideInInspector]
    public int bindingIndex = -1;
}
