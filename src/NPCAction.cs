public enum NPCAction {
    None,
    Walking,
    Attacking
}
