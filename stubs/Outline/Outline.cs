// Stand-in for the outline highlight asset: a component switched on to outline its object; nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour
{
}
