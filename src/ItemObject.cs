/*
 * An editor-created asset holding an item's display name and description.
 */
using UnityEngine;

[CreateAssetMenu]
public class ItemObject : ScriptableObject {
    public string Name;
    public string Description;
}
