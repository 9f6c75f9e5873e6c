/*
 * Uses Mirror networking to drive an NPC quest point: its dialogue lines, its quest lifecycle and
 * its quest chain. Interact raises a PNJ game-button event, and for the local player sends the
 * server either Dialogue or CmdSubmitPressed, chosen by inputEventContext. Both commands step
 * through line lists with index fields stored on the referenced QuestInfo and DialogueQuestPoint
 * objects. Each line reaches every client through the ChangeDialogue RPC, and an empty string
 * closes the panel. currentQuestState follows onQuestStateChange events for this point's quest
 * name, and its hook updates the quest icon. When a quest is finished, the point moves on to
 * questNext or leaves quest mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using System.Collections;

public class QuestPoint : NetworkBehaviour, IInteractable
{
    [Header("Quest")]
    [SerializeField] private QuestInfo questInfoForPoint;
    [SerializeField] private QuestIcon questIcon;
    private string questName;
    [Header("Config")]
    [SerializeField][SyncVar] private bool startPoint = true;
    [SerializeField][SyncVar] private bool finishPoint = true;
    /// <summary>
    /// When the value changes, OnQuestStateChanged runs on the clients and refreshes the icon.
    /// </summary>
    [SyncVar(hook = nameof(OnQuestStateChanged))]
    private QuestState currentQuestState;

    [SyncVar]
    [Header("Config Dialogue")]
    bool firstInteract = true;
    [SerializeField] private Image panelDialogue;
    private TextMeshProUGUI dialogueText;
    [SerializeField] private Image panelName;
    private TextMeshProUGUI nameText;
    [SerializeField] private string pnjName;
    [SerializeField] private DialogueQuestPoint dialogueQuestPoint;
    /// <summary>
    /// Selects which command an interaction sends. DIALOGUE steps through text, and DEFAULT submits
    /// quest actions such as start, finish and help.
    /// </summary>
    [SyncVar] InputEventContext inputEventContext = InputEventContext.DIALOGUE;


    public QuestInfo GetQuestInfo()
    {
        return questInfoForPoint;
    }
    public void SetQuestInfo(QuestInfo questInfo)
    {
        questInfoForPoint = questInfo;
    }
    public string GetQuestName()
    {
        return questName;
    }
    public void SetQuestName(string newQuestName)
    {
        questName = newQuestName;
    }
    public InputEventContext getInputEventContext()
    {
        return inputEventContext;
    }
    /// <summary>
    /// The commands below call this on the server, so the SyncVar change reaches the clients.
    /// </summary>
    public void ChangeInputEventContext(InputEventContext newContext)
    {
        inputEventContext = newContext;
    }
    /// <summary>
    /// Runs on every client. An empty string resets the mouth and swaps back to the name panel; any
    /// other text opens the dialogue panel and plays the mouth animation.
    /// </summary>
    [ClientRpc]
    private void ChangeDialogue(string newString)
    {
        if (dialogueText != null)
        {
            dialogueText.text = newString;
            if(dialogueText.text=="")
            {
                 StartCoroutine(ChangeFaceDialogueEnumerator(false));
                panelDialogue.transform.gameObject.SetActive(false);
                panelName.transform.gameObject.SetActive(true);
            }
            else
            {
                StartCoroutine(ChangeFaceDialogueEnumerator(true));
                panelName.transform.gameObject.SetActive(false);
                panelDialogue.transform.gameObject.SetActive(true);
            }        

        }
    }

    /// <summary>
    /// Sets the visor's mouth index to a random value between 1 and 3.5 while speaking, and to 0
    /// otherwise.
    /// </summary>
    private void ChangeFaceDialogue(bool isSpeaking)
    {
        // Requires the first SkinnedMeshRenderer among the children to have at least two
        // materials.
        Material visorMat = GetComponentInChildren<SkinnedMeshRenderer>().materials[1];
        if (isSpeaking)
        {
          
            float rnd = Random.Range(1f, 3.5f);
            visorMat.SetFloat("_Index_Mounth", rnd);


        }
        else
        {
            visorMat.SetFloat("_Index_Mounth", 0f);
        }

    }

    /// <summary>
    /// Holds the mouth at 2.5, then 1, then 3.5 for 0.2 to 0.7 seconds each, so roughly 0.6 to 2.1
    /// seconds in all, and then closes it at 0.
    /// </summary>
    IEnumerator ChangeFaceDialogueEnumerator(bool isSpeaking)
    {
        Material visorMat = GetComponentInChildren<SkinnedMeshRenderer>().materials[1];
        if (!isSpeaking)
        {
            visorMat.SetFloat("_Index_Mounth", 0f);
        }
        else
        {
            float rnd1 = Random.Range(0.2f, 0.7f);
            visorMat.SetFloat("_Index_Mounth", 2.5f);
            yield return new WaitForSeconds(rnd1);

            float rnd2 = Random.Range(0.2f, 0.7f);
            visorMat.SetFloat("_Index_Mounth", 1f);
            yield return new WaitForSeconds(rnd2);

            float rnd3 = Random.Range(0.2f, 0.7f);
            visorMat.SetFloat("_Index_Mounth", 3.5f);
            yield return new WaitForSeconds(rnd3);

            visorMat.SetFloat("_Index_Mounth", 0f);

        }
    }

    //Donne si c'est le point de debut ou de fin de la quete
    public bool isStartPoint()
    {
        return startPoint;
    }
    public bool isfinishPoint()
    {
        return finishPoint;
    }

    //Donne les Info dr la quete du point
    public QuestInfo getQuestInfo()
    {
        return questInfoForPoint;
    }
    private void Awake()
    {
        if (questInfoForPoint != null)
        {
            questName = questInfoForPoint.name;
            questInfoForPoint.indexDialogueQuestRequirements = -1;
            questInfoForPoint.indexDialogueQuestStart = -1;
            questInfoForPoint.indexDialogueQuestFinish = -1;
        }
        else
        {
            questName = null;
        }



        // A point without a quest is treated as finished, and Dialogue then offers its general
        // lines.
        if (questName == null)
        {
            currentQuestState = QuestState.FINISHED;
        }
        // Both panels must have a TextMeshProUGUI child, or Awake fails here.
        dialogueText = panelDialogue.GetComponentInChildren<TextMeshProUGUI>();
        nameText = panelName.GetComponentInChildren<TextMeshProUGUI>();
        nameText.text = pnjName;
        panelDialogue.transform.gameObject.SetActive(false);
        panelName.transform.gameObject.SetActive(true);

        dialogueQuestPoint.indexDialogueStart = -1;
        dialogueQuestPoint.indexDialogueFinish = -1;
        dialogueQuestPoint.indexDialogueNotQuest = -1;
    }

    private void Start()
    {

        // Checked again so that a quest info cleared through SetQuestInfo after Awake still leaves
        // the point finished.
        if (GetQuestInfo() == null)
        {
            questName = null;
            currentQuestState = QuestState.FINISHED;
        }
    }
    private void OnEnable()
    {
        GameEventsManager.instance.questEvents.onQuestStateChange += QuestStateChange;
    }
    private void OnDisable()
    {
        GameEventsManager.instance.questEvents.onQuestStateChange -= QuestStateChange;
    }
    public void Interact(Player player)
    {
        // Raised on every call, before the local-player check, so each interaction counts for
        // GameButtonQuestStep steps watching PNJ.
        GameEventsManager.instance.miscEvents.GameButtonAction(GameEventsManager.ActionOn.PNJ);
        if (player.isLocalPlayer)
        {
            switch (inputEventContext)
            {
                case InputEventContext.DEFAULT:
                    CmdSubmitPressed();
                    break;
                case InputEventContext.DIALOGUE:
                    Dialogue();
                    break;
            }
        }
    }

    public void LongInteract(Player player)
    {
        //rien mais doit etre là 
    }

    /// <summary>
    /// requiresAuthority = false lets any client call this command; the body runs on the server,
    /// using the server's own copy of dialogueText.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void Dialogue()
    {
        if (questName == null && !firstInteract)
        {
            if (dialogueText.text == "" && dialogueQuestPoint.dialogueNotQuest.Count != 0)
            {

                if (dialogueQuestPoint.indexDialogueNotQuest + 1 < dialogueQuestPoint.dialogueNotQuest.Count)
                {
                    dialogueQuestPoint.indexDialogueNotQuest++;

                }
                else
                {
                    dialogueQuestPoint.indexDialogueNotQuest = 0;
                }
                ChangeDialogue(dialogueQuestPoint.dialogueNotQuest[dialogueQuestPoint.indexDialogueNotQuest]);
            }
            else
            {
                ChangeDialogue("");
            }
        }
        else
        {
            if (firstInteract == true)
            {
                // Intro lines are shown one per press. With 2 lines, press 1 shows index 0, press
                // 2 shows index 1, and press 3 clears firstInteract and closes.
                if ((dialogueQuestPoint.indexDialogueStart + 1) < dialogueQuestPoint.dialoguePointStart.Count && dialogueQuestPoint.dialoguePointStart.Count != 0)
                {
                    dialogueQuestPoint.indexDialogueStart++;
                    ChangeDialogue(dialogueQuestPoint.dialoguePointStart[dialogueQuestPoint.indexDialogueStart]);
                }
                else
                {
                    firstInteract = false;
                    ChangeDialogue("");
                }
            }
            else
            {
                //Si quest en dialogue REQIREMENTS_NOT_MET 
                if (currentQuestState.Equals(QuestState.REQUIREMENTS_NOT_MET))
                {
                    // Requirement lines are shown one per press. After the last one the index
                    // returns to -1 and the panel closes, so the lines repeat on later presses. An
                    // empty list does nothing.
                    if (questInfoForPoint.indexDialogueQuestRequirements + 1 < questInfoForPoint.dialogueQuestRequirements.Count && questInfoForPoint.dialogueQuestRequirements.Count != 0)
                    {
                        questInfoForPoint.indexDialogueQuestRequirements++;
                        ChangeDialogue(questInfoForPoint.dialogueQuestRequirements[questInfoForPoint.indexDialogueQuestRequirements]);
                    }
                    else
                    {
                        if (questInfoForPoint.dialogueQuestRequirements.Count != 0)
                        {
                            questInfoForPoint.indexDialogueQuestRequirements = -1;
                            ChangeDialogue("");
                        }

                    }
                }//si quest en dialogues pas encore commencé
                else
                {
                    // In any other state the quest-start lines are used. Once the last line is
                    // shown, for example index 2 of 3 where 2 + 1 >= 3, the context switches to
                    // DEFAULT so the next press reaches CmdSubmitPressed. An empty list switches
                    // at once without showing anything.
                    if (questInfoForPoint.indexDialogueQuestStart + 1 < questInfoForPoint.dialogueQuestStart.Count && questInfoForPoint.dialogueQuestStart.Count != 0)
                    {
                        questInfoForPoint.indexDialogueQuestStart++;
                        ChangeDialogue(questInfoForPoint.dialogueQuestStart[questInfoForPoint.indexDialogueQuestStart]);
                        if (questInfoForPoint.indexDialogueQuestStart + 1 >= questInfoForPoint.dialogueQuestStart.Count)
                        {
                            ChangeInputEventContext(InputEventContext.DEFAULT);
                        }
                    }
                    else
                    {
                        if (questInfoForPoint.dialogueQuestStart.Count == 0)
                        {
                            ChangeInputEventContext(InputEventContext.DEFAULT);
                        }
                    }
                }
            }
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdSubmitPressed()
    {

        // Closes any open line before the state-specific actions run.
        if (dialogueText.text != "")
        {
            ChangeDialogue("");
        }
        // The event only reports the unmet requirements; the state is left unchanged here.
        if (currentQuestState.Equals(QuestState.REQUIREMENTS_NOT_MET) && startPoint)
        {
            GameEventsManager.instance.questEvents.RequierementNotMetQuest(questInfoForPoint);

        }
        if (currentQuestState.Equals(QuestState.IN_PROGRESS))
        {
            if (startPoint || finishPoint)
            {

                // Help lines come from the QuestStep component on the prefab at the quest's
                // current step index. They cycle one per press, and after the last one the index
                // returns to -1 and the panel closes.
                if (((questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().indexDialogueQuestHelp) + 1) < (questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().dialogueQuestHelp.Count) && (questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().dialogueQuestHelp.Count != 0))
                {
                    questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().indexDialogueQuestHelp++;
                    ChangeDialogue(questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().dialogueQuestHelp[questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().indexDialogueQuestHelp]);

                }
                else
                {
                    questInfoForPoint.questStepPrefabs[questInfoForPoint.getCurrentQuestStepIndexInQuest()].GetComponent<QuestStep>().indexDialogueQuestHelp = -1;
                    ChangeDialogue("");
                }
            }
        }

        // If start point in the previous quest state is Can start
        if (currentQuestState.Equals(QuestState.CAN_START) && startPoint)
        {
            GameEventsManager.instance.questEvents.StartQuest(questInfoForPoint);
            ChangeDialogue("");
        }

        if (currentQuestState.Equals(QuestState.CAN_FINISH) && finishPoint)
        {
            // Finish lines are shown one per press, and the press after the last line raises
            // FinishQuest. This index is reset only in Awake or when moving to the next quest.
            if (((questInfoForPoint.indexDialogueQuestFinish) + 1) < (questInfoForPoint.dialogueQuestFinish.Count) && (questInfoForPoint.dialogueQuestFinish.Count != 0))
            {
                questInfoForPoint.indexDialogueQuestFinish++;
                ChangeDialogue(questInfoForPoint.dialogueQuestFinish[questInfoForPoint.indexDialogueQuestFinish]);
            }
            else
            {
                GameEventsManager.instance.questEvents.FinishQuest(questInfoForPoint);
            }

        }

        if (currentQuestState.Equals(QuestState.FINISHED))
        {
            // Step progress and the general-line index are reset before the quest info may be
            // replaced below.
            questInfoForPoint.setCurrentQuestStepIndexInQuest(0); // Raz du compteur d'etape dans la quete

            dialogueQuestPoint.indexDialogueNotQuest = -1; // Raz du compteur du dialogue de la derniere quete si pas de quete suivante


            ChangeDialogue("");


            // The point moves to the next quest and resets that quest's dialogue indexes. It sets
            // the state to REQUIREMENTS_NOT_MET locally and returns to DIALOGUE, so the next press
            // goes through the requirement lines. Later QuestStateChange events for the new name
            // overwrite this state.
            if (questInfoForPoint.questNext != null)
            {
                questInfoForPoint = questInfoForPoint.questNext;
                questName = questInfoForPoint.name; // nom de la premiere quete equivalent

                questInfoForPoint.indexDialogueQuestRequirements = -1; // Raz du compteur du dialogue d'exigence
                questInfoForPoint.indexDialogueQuestStart = -1;  // Raz du compteur du dialogue de debut
                questInfoForPoint.indexDialogueQuestFinish = -1; // Raz du compteur du dialogue de fin

                currentQuestState = QuestState.REQUIREMENTS_NOT_MET; // On met la nouvelle quete en condition non met

                ChangeInputEventContext(InputEventContext.DIALOGUE); //on met le context en dialogue
            }
            else
            {
                // At the end of the chain a null questName makes QuestStateChange ignore events,
                // and Dialogue uses the general lines. The state stays FINISHED, so further
                // DEFAULT presses come back here and show dialoguePointFinish one line per press,
                // and after its last line the context returns to DIALOGUE.
                startPoint = false;
                finishPoint = false;
                questName = null;

                if ((dialogueQuestPoint.indexDialogueFinish + 1) < (dialogueQuestPoint.dialoguePointFinish.Count) && (dialogueQuestPoint.dialoguePointFinish.Count != 0))
                {
                    dialogueQuestPoint.indexDialogueFinish++;
                    ChangeDialogue(dialogueQuestPoint.dialoguePointFinish[dialogueQuestPoint.indexDialogueFinish]);
                    if (dialogueQuestPoint.indexDialogueFinish + 1 >= dialogueQuestPoint.dialoguePointFinish.Count)
                    {
                        ChangeInputEventContext(InputEventContext.DIALOGUE);
                    }
                }
                else
                {
                    if (dialogueQuestPoint.dialoguePointFinish.Count == 0)
                    {
                        ChangeInputEventContext(InputEventContext.DIALOGUE);
                    }
                }
            }

            // Raised on every press made while the state is FINISHED, not only on the first one.
            GameEventsManager.instance.questEvents.ChangeQuestToNextQuest(); // Permet de changer les etat des quetes suivante si elle sont en cnd_start
        }
    }

    private void QuestStateChange(Quest quest)
    {
        // A point without a quest ignores all state events; events match this point by the quest
        // info's name.
        if (questName != null)
        {
            if (quest != null && quest.info.name.Equals(questName))
            {
                currentQuestState = quest.state;
            }
        }

    }

    /// <summary>
    /// Runs on the clients and passes the current start and finish flags along with the new state
    /// to the icon.
    /// </summary>
    private void OnQuestStateChanged(QuestState oldState, QuestState newState)
    {
        questIcon.SetState(newState, startPoint, finishPoint);
    }
}
