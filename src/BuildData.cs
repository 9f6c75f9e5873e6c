/*
 * Asset describing one buildable thing: its display name and sprite, type and category, prefab to
 * place, material, and the items it costs.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;


[CreateAssetMenu(fileName = "BuildData", menuName = "Data/BuildData")]
public class BuildData : ScriptableObject
{
    public string buildName;
    public Sprite sprite;
    public BuildType buildType;
    public BuildCategory category;
    public GameObject prefab;
    public MaterialType material;
    public List<Item> costList;
}
