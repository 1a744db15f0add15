public enum FireMode {
    Semi,
    Auto,
    Burst
}
