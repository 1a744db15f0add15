/*
 * Sizes its rect each frame, in the editor too, to the text's line count.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class ChatTextMessage : MonoBehaviour
{
    TextMeshProUGUI text;
    RectTransform rect;

    void Update()
    {
        if (text == null)
            text = GetComponent<TextMeshProUGUI>();

        if (rect == null)
            rect = GetComponent<RectTransform>();

        // Three lines give height 75; width follows the anchors.
        rect.sizeDelta = new Vector2(0, 25 * text.textInfo.lineCount);
    }
}
