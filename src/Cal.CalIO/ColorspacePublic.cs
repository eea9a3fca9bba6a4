namespace Cal.CalIO
{
    // Packs an RGB triplet (16 bits a channel) into one colour-space index.
    public static class ColorspacePublic
    {
        public static ulong EncodeRGB_Index(ushort r, ushort g, ushort b)
        {
            return ((ulong)r << 32) | ((ulong)g << 16) | b;
        }
    }
}
