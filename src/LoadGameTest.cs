/*
 * Loads the scene at build index number as soon as it starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadGameTest : MonoBehaviour
{
    [SerializeField]
    private int number;

    void Start()
    { 
        SceneManager.LoadScene(number);
    }
}
