/*
 * Holds the most recently awakened InventoryStorage in a static Instance field for access from
 * anywhere.
 */
using UnityEngine;

public class InventoryStorage : MonoBehaviour {
  public static InventoryStorage Instance;

  private void Awake() {
    Instance = this;
  }
}
