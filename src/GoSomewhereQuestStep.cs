/*
 * A quest step that finishes once a place-reached event names the configured place. On Start it
 * finds a CompassBar and, if a Place with a matching name exists, adds a compass marker for it;
 * OnDestroy removes that marker. The event handler is subscribed only while the component is
 * enabled. A restored state string can mark the place as already visited.
 */
using System.Linq;
using UnityEngine;

public class GoSomewhereQuestStep : QuestStep
{
    bool isBeenThere;

    [SerializeField]
    string nameOfPlace;

    [Header("Compass")]
    [SerializeField] private string label = "";
    [SerializeField] private Sprite icon;
    [SerializeField] private Color color = Color.black;
    [SerializeField] private float iconScale = 1f;

    private CompassBar compass = null;
    private int markerID;
    void Start()
    {
        isBeenThere = false;
        UpdateState();
        compass = GameObject.FindFirstObjectByType<CompassBar>();
        
        if(compass)
        {
            // Takes the first Place whose namePlace matches; with FindObjectsSortMode.None the
            // order is unspecified, so among duplicate names any one may be picked.
            var marker = FindObjectsByType<Place>(FindObjectsSortMode.None).FirstOrDefault(p => p.namePlace == nameOfPlace);
            if(marker != null)
            {
                markerID = compass.AddDynamicMarker(marker.transform, label, icon, color, iconScale);
            }
        }
    }

    void OnDestroy()
    {
        if(compass)
        {
            compass.RemoveDynamicMarker(markerID);
        }
    }

    private void OnEnable()
    {
        GameEventsManager.instance.miscEvents.onReachPlace += ReachPlace;
    }

    private void OnDisable()
    {
        GameEventsManager.instance.miscEvents.onReachPlace -= ReachPlace;
    }

     void ReachPlace(string _namePlace)
    {
        if(_namePlace == nameOfPlace && !isBeenThere)
        {
            isBeenThere = true;
        }

        // Once the flag is set, any later reach event, even for another place, calls
        // FinishQuestStep; the base class lets the step finish only once.
        if (isBeenThere)
        {
            FinishQuestStep();
        }
    }

    private void UpdateState()
    {
    }

    protected override void SetQuestStepState(string state)
    {
        // bool.Parse accepts only "True" or "False" (case-insensitive) and throws FormatException
        // on anything else.
        isBeenThere = bool.Parse(state);
        UpdateState();
    }

}
