/*
 * Writes the application version into a TextMeshPro at Start, also in edit mode.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class GameVersion : MonoBehaviour
{
    private TextMeshPro text;

    void Awake()
    {
        text = GetComponent<TextMeshPro>();
    }
    
    void Start()
    {
        text.text = "Version " + Application.version;
    }


}
