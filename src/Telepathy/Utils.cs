namespace Telepathy {
    public static class Utils {
        // Writes the 4 bytes of value into bytes at offset, most significant first.
        public static void IntToBytesBigEndianNonAlloc(int value, byte[] bytes, int offset) {
            bytes[offset + 0] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }
    }
}
