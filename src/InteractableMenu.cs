using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pause menu that the head ray points at; Instance is the last one awakened.
/// </summary>
public class InteractableMenu : MonoBehaviour {
  public static InteractableMenu Instance;

  private void Awake() {
    Instance = this;
  }

  /// <summary>
  /// Clears the button that the head ray selected, so nothing stays highlighted once the menu closes.
  /// </summary>
  public void Reset() {
    EventSystem.current.SetSelectedGameObject(null);
  }
}
