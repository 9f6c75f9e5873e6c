/*
 * Tints each slider's fill image with one color channel taken from that slider's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderColoration : MonoBehaviour
{
    [SerializeField] private Slider sliderRed;
    [SerializeField] private Slider sliderGreen;
    [SerializeField] private Slider sliderBlue;

    private void Start()
    {
        // Only the red channel changes: 0.5 turns a white fill into (0.5, 1, 1). Values are used
        // unscaled, and the value held at start is not applied until the slider changes.
        sliderRed.onValueChanged.AddListener(value => 
        {
            Color color = sliderRed.fillRect.GetComponent<Image>().color;
            color.r = value;
            sliderRed.fillRect.GetComponent<Image>().color = color;
        });
        sliderGreen.onValueChanged.AddListener(value => 
        {
            Color color = sliderGreen.fillRect.GetComponent<Image>().color;
            color.g = value;
            sliderGreen.fillRect.GetComponent<Image>().color = color;
        });
        sliderBlue.onValueChanged.AddListener(value => 
        {
            Color color = sliderBlue.fillRect.GetComponent<Image>().color;
            color.b = value;
            sliderBlue.fillRect.GetComponent<Image>().color = color;
        });
    }

    private void Update()
    {
        
    }
}
