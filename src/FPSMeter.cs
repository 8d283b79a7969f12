/*
 * Shows a smoothed frame time and frame rate in the attached Text, and the object survives scene
 * loads.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FPSMeter : MonoBehaviour
{
    float _deltaTime;
    Text _text;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _text = gameObject.GetComponent<Text>();
    }

    private void Update()
    {
        // Moves the average a tenth of the way toward this frame's time: an average of 0.016 and a
        // frame of 0.026 give 0.017, shown as 17.0 ms (59 fps).
        _deltaTime += (Time.unscaledDeltaTime - _deltaTime) * 0.1f;

        float ms = _deltaTime * 1000.0f;
        float fps = 1.0f / _deltaTime;
        _text.text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
    }
}
