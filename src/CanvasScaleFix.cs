/*
 * Each frame, sizes a RectTransform to a square one screen-height wide and scales it by the aspect
 * ratio over half the screen width.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScaleFix : MonoBehaviour
{
    private RectTransform rect;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    void Update()
    {
        rect.sizeDelta = new Vector2(Screen.height, Screen.height);

        float aspect = (float)Screen.width / Screen.height;

        // This is integer division, so a width of 1921 gives 960.
        float s = Screen.width/2;
        transform.localScale = new Vector3(aspect / s, aspect / s, aspect / s);
    }
}
