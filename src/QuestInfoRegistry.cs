/*
 * Holds the scene-wide index of quest assets by id that the network reader uses to resolve ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestInfoRegistry : MonoBehaviour
{
    public static QuestInfoRegistry instance;
    public List<QuestInfo> allQuests;
    Dictionary<string, QuestInfo> lookup;

    void Awake()
    {
        instance = this;
        // lookup used by network messages
        lookup = new Dictionary<string, QuestInfo>();
        foreach (QuestInfo questInfo in allQuests) 
        {
            // Indexer assignment lets a later asset with the same id replace an earlier one
            // instead of throwing.
            lookup[questInfo.id] = questInfo;
        }
    }
    
    public QuestInfo GetById(string id)
    {
        return lookup.TryGetValue(id, out QuestInfo result) ? result : null;
    }
}
