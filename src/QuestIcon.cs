/*
 * Shows a quest point's state as the color of its renderer, or hides the icon once the quest is
 * finished.
 */
using UnityEngine;

public class QuestIcon : MonoBehaviour 
{
    public void SetState(QuestState newState, bool startPoint, bool finishPoint)
    {
        // Activating first means every state except FINISHED makes the icon visible again,
        // including a state that leaves the color unchanged.
        gameObject.SetActive(true);

        switch (newState)
        {
            case QuestState.REQUIREMENTS_NOT_MET:
                // Start points recolor only for the two pre-start states, and finish points only
                // for the two running states; any other combination keeps the previous color.
                if (startPoint)
                {
                    gameObject.GetComponent<Renderer>().material.color = Color.gray;
                }
                break;
            case QuestState.CAN_START:
                if (startPoint)
                {
                    gameObject.GetComponent<Renderer>().material.color = Color.yellow;
                }
                break;
            case QuestState.IN_PROGRESS:
                if (finishPoint)
                {
                    gameObject.GetComponent<Renderer>().material.color = Color.orange;
                }
                break;
            case QuestState.CAN_FINISH:
                if (finishPoint)
                {
                    gameObject.GetComponent<Renderer>().material.color = Color.red;
                }
                break;
            case QuestState.FINISHED:
                gameObject.SetActive(false);
                break;
            default:
                Debug.LogWarning("Quest State not recognized by switch statement for quest icon: " + newState);
                break;
        }
    }
}
