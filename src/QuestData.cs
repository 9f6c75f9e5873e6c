/*
 * Editor-created asset describing one board quest: identifier, icon, level, title, description,
 * objective and colour. QuestBoardManager clamps questLevel into its column range, so level 7 on a
 * three-column board lands in column 2.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewQuest", menuName = "Quest System/Quest Data")]
public class QuestData : ScriptableObject
{
    [Header("Identification")]
    public string questId;

    [Header("Visuel")]
    public Sprite questIcon;

    [Header("Niveau / Difficulté")]
    [Tooltip("Niveau de quête (correspond à l'index de colonne du tableau)")]
    public int questLevel;
    public string questTitle = "Nouvelle Quête";
    [TextArea(2, 5)]
    public string questDescription = "Description de la quête...";
    [TextArea(2, 4)]
    public string questObjective = "Objectif principal";
    public Color questColor = Color.white;
}
