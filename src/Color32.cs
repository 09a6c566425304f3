namespace VELRARIO
{
    /// <summary>
    /// A 24-bit RGB color, one byte per channel.
    /// </summary>
    struct Color32
    {
        public byte r, g, b;

        public Color32(byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
}
