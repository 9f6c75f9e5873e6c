using System;
using UnityEngine;

/// <summary>
/// Saved state and status of a step; the default constructor uses empty strings rather than null.
/// </summary>
[Serializable] // Permet Unity de le montrer dans Inspector
public class QuestStepState
{
    public string state;
    public string status;

    public QuestStepState(string state, string status)
    {
        this.state = state;
        this.status = status;
    }
    public QuestStepState()
    {
        state = "";
        status = "";
    }
}
