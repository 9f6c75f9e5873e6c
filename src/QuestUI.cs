/*
 * Builds the quest list panel in code and drives a status icon. Start picks the panel inside the
 * scroll view, adds a "No Quest" row and subscribes CheckQuestCurrent to onChangeQuestUI;
 * OnDestroy unsubscribes. Each event destroys all rows and rebuilds one per quest, showing its id,
 * its step descriptions with finished steps in green, and its rewards. The icon is blue with blank
 * text when there are no quests and red with "?" otherwise. It turns green with "!" when a listed
 * quest has all its steps finished.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestUI : NetworkBehaviour
{
    [Header("Components")]
    [SerializeField] private ScrollRect scrollRectQuest;

    [SerializeField] private TMP_FontAsset font;

    private GameObject panel;

    [SerializeField] private Image questInfoImage;
    [SerializeField] private TextMeshProUGUI tmpInfo;

    /// <summary>
    /// Icon colours: red while quests are pending, green when one is complete, blue when there are
    /// none.
    /// </summary>
    private Color red = new Color(202f / 255f, 70f / 255f, 70f / 255f, 1f);
    private Color green = new Color(60f / 255f, 185f / 255f, 60f / 255f, 1f);
    private Color blue = new Color(85f / 255f, 245f / 255f, 245f / 255f, 1f);

    public void Start()
    {

        // Rows are parented to the first VerticalLayoutGroup under the scroll rect, which stacks
        // them; if there is none, .gameObject throws NullReferenceException.
        panel = scrollRectQuest.GetComponentInChildren<VerticalLayoutGroup>().gameObject;

        // This placeholder row stays until the first onChangeQuestUI event clears the panel.
        addInfoNoQuest();

        questInfoImage.color = blue;
        tmpInfo.text = " ";

        GameEventsManager.instance.questEvents.onChangeQuestUI += CheckQuestCurrent;

    }

    public void OnDestroy()
    {
        GameEventsManager.instance.questEvents.onChangeQuestUI -= CheckQuestCurrent;

    }

    private void addInfoNoQuest()
    {
        GameObject goBG = new GameObject("NoQuest");
        goBG.transform.SetParent(panel.transform);
        
        Image imageBG = goBG.AddComponent<Image>();
        // Adding an Image gives the new GameObject a RectTransform, so this lookup finds one and
        // can set the row size.
        imageBG.GetComponent<RectTransform>().sizeDelta = new Vector2(1705, 172);

        imageBG.color = new Color(0, 0, 0.54f, 0.5f);

        GameObject goTitle = new GameObject("NoQuest");
        goTitle.transform.SetParent(goBG.transform);

        TextMeshProUGUI tmpTitle = goTitle.AddComponent<TextMeshProUGUI>();
        tmpTitle.GetComponent<RectTransform>().sizeDelta = new Vector2(600, tmpTitle.GetComponent<RectTransform>().sizeDelta.y);
        tmpTitle.font = font;
        tmpTitle.enableAutoSizing = true;
        tmpTitle.fontSize = 30;
        tmpTitle.alignment = TextAlignmentOptions.Center;
        tmpTitle.alignment = TextAlignmentOptions.Midline;
        tmpTitle.text = "No Quest For the Moment";
    }
    private void addQuestUI(QuestInfo questCurrentInfo)
    {
        // The row is named after the QuestInfo asset, and its child texts take "ID" and "QD"
        // prefixes on that name.
        GameObject goBG = new GameObject(questCurrentInfo.name);
        goBG.transform.SetParent(panel.transform);

        Image imageBG = goBG.AddComponent<Image>();
        imageBG.GetComponent<RectTransform>().sizeDelta = new Vector2(1705, 172);

        imageBG.color = new Color(0, 0, 0.54f, 0.5f);

        addDescriptionQuestUI(goBG.transform, questCurrentInfo);

        GameObject goReward = new GameObject("RewardText");
        goReward.transform.SetParent(goBG.transform);

        TextMeshProUGUI tmpReward = goReward.AddComponent<TextMeshProUGUI>();
        // This sets a world-space position, not one relative to the row.
        goReward.GetComponent<RectTransform>().position = new Vector3(415, 0, 0);
        tmpReward.font = font;
        tmpReward.enableAutoSizing = true;
        tmpReward.fontSizeMin = 18;
        tmpReward.fontSizeMax = 40;
        tmpReward.alignment = TextAlignmentOptions.Left;
        tmpReward.alignment = TextAlignmentOptions.Midline;
        tmpReward.text = "Reward : ";

        addRewardQuestUI(goBG.transform, questCurrentInfo);
    }

    private void addDescriptionQuestUI(Transform tf, QuestInfo questCurrentInfo)
    {
        GameObject goTitle = new GameObject("ID" + tf.name);
        goTitle.transform.SetParent(tf);

        TextMeshProUGUI tmpTitle = goTitle.AddComponent<TextMeshProUGUI>();
        goTitle.GetComponent<RectTransform>().position = new Vector3(-500, 0, 0);
        goTitle.GetComponent<RectTransform>().sizeDelta = new Vector2(400, goTitle.GetComponent<RectTransform>().sizeDelta.y);
        tmpTitle.font = font;
        tmpTitle.enableAutoSizing = true;
        tmpTitle.fontSizeMin = 30;
        tmpTitle.fontSizeMax = 40;
        tmpTitle.alignment = TextAlignmentOptions.Left;
        tmpTitle.alignment = TextAlignmentOptions.Midline;
        tmpTitle.text = questCurrentInfo.id;


        GameObject goDescription = new GameObject("QD" + tf.name);
        goDescription.transform.SetParent(tf);

        TextMeshProUGUI tmpDescription = goDescription.AddComponent<TextMeshProUGUI>();
        goDescription.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        goDescription.GetComponent<RectTransform>().sizeDelta = new Vector2(575, goDescription.GetComponent<RectTransform>().sizeDelta.y);
        tmpDescription.font = font;
        tmpDescription.enableAutoSizing = true;
        tmpDescription.fontSizeMin = 30;
        tmpDescription.fontSizeMax = 40;
        tmpDescription.alignment = TextAlignmentOptions.Left;
        tmpDescription.alignment = TextAlignmentOptions.Midline;
        string completeDesc = "";

        // A single step gets no number prefix. It turns green once the current step index is above
        // 0, meaning the only step is done, and the icon then switches to green with "!".
        if(questCurrentInfo.questStepPrefabs.Length == 1)
        {
            
            if(questCurrentInfo.getCurrentQuestStepIndexInQuest() > 0)
            {
                questInfoImage.color = green;
                tmpInfo.text = "!";
                completeDesc += " <color=green>";
            }
           
            // The description is read from the QuestStep component on the step prefab itself, not
            // from a spawned instance.
            completeDesc += "\n- " + questCurrentInfo.questStepPrefabs[0].GetComponent<QuestStep>().descStep;

            if(questCurrentInfo.getCurrentQuestStepIndexInQuest() > 0)
            {
                completeDesc += "</color>";
            }

            tmpDescription.text = completeDesc;
        }
        else
        {
            int tmpIndexDesc;

            // cpt counts the steps already finished, to tell when the whole quest is done.
            int cpt = 0;

            for(int i = 0; i < questCurrentInfo.questStepPrefabs.Length; i++)
            {
                tmpIndexDesc = i +1;
                if(questCurrentInfo.getCurrentQuestStepIndexInQuest() > i)
                {
                    cpt++;
                    completeDesc += " <color=green>";
                }
                
                completeDesc += "\n"+ tmpIndexDesc + " - " + questCurrentInfo.questStepPrefabs[i].GetComponent<QuestStep>().descStep;

                if(questCurrentInfo.getCurrentQuestStepIndexInQuest() > i)
                {
                    completeDesc += "</color>";
                }

                // cpt can reach the step count only on the last iteration, and only if every step
                // is done. Nothing in a rebuild resets the icon to red after this, so one complete
                // quest keeps it green.
                if(cpt == questCurrentInfo.questStepPrefabs.Length)
                {
                    questInfoImage.color = green;
                    tmpInfo.text = "!";
                }
            }
            tmpDescription.text = completeDesc;
        }
    }
    private void addRewardQuestUI(Transform tf, QuestInfo questCurrentInfo)
    {
        GameObject goDescriptionReward = new GameObject("RewardDescription");
        goDescriptionReward.transform.SetParent(tf);

        TextMeshProUGUI tmpDescriptionReward = goDescriptionReward.AddComponent<TextMeshProUGUI>();
        goDescriptionReward.GetComponent<RectTransform>().position = new Vector3(600, 0, 0);
        tmpDescriptionReward.font = font;
        tmpDescriptionReward.enableAutoSizing = true;
        tmpDescriptionReward.fontSizeMin = 30;
        tmpDescriptionReward.fontSizeMax = 40;
        tmpDescriptionReward.alignment = TextAlignmentOptions.Left;
        tmpDescriptionReward.alignment = TextAlignmentOptions.Midline;
        string completeRewardDesc = "";

        // Gold is listed only when non-zero. Each other reward adds a line with its count and
        // display name, and "None" is shown when neither produced any text.
        if(questCurrentInfo.goldReward != 0)
        {
            completeRewardDesc += questCurrentInfo.goldReward + " Gold";
        }

        foreach(Item _item in questCurrentInfo.otherReward)
        {
            completeRewardDesc += "\n" + _item.count + " " + _item.data.displayName;
        }
        if(completeRewardDesc == "")
        {
            completeRewardDesc = "None";
        }


        tmpDescriptionReward.text = completeRewardDesc;

    }

    private void cleanQuestUI()
    {
        foreach (Transform tf in panel.transform)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the transform is allowed. The old rows still exist as children while the new ones
            // are added in the same call.
            Destroy(tf.gameObject);
        }
    }
    private void CheckQuestCurrent(SyncList<Quest> _currentQuests)
    {   
        // Rebuilding from scratch on each event keeps rows from piling up, and it also removes the
        // placeholder row added in Start.
        cleanQuestUI();    

        if(_currentQuests.Count == 0)
        {
            addInfoNoQuest();
            questInfoImage.color = blue;
            tmpInfo.text = " ";

        }
        else
        {
            // Red is set before the rows are built, so addDescriptionQuestUI can still switch it
            // to green for a finished quest.
            questInfoImage.color = red;
            tmpInfo.text = "?";
        }
        
        foreach(Quest quest in _currentQuests)
        {
            addQuestUI(quest.info);
        }
    }

    private void RpcUpdateUI(TextMeshProUGUI tmp, string text)
    {
        tmp.text = text;
    }
}
