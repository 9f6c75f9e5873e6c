/*
 * Editor-created asset holding three lists of multi-line dialogue strings, for a quest start, a
 * quest finish and a not-quest case, each paired with an index field that defaults to -1.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueQuestPoint", menuName = "ScriptableObjects/DialogueQuestPoint", order = 2)]
public class DialogueQuestPoint : ScriptableObject
{    
    public int indexDialogueStart = -1;

    [TextArea(2,5)]
    public List<string> dialoguePointStart;

    public int indexDialogueFinish = -1;

    [TextArea(2,5)]
    public List<string> dialoguePointFinish;

    public int indexDialogueNotQuest = -1;

    [TextArea(2,5)]
    public List<string> dialogueNotQuest;

    
}
