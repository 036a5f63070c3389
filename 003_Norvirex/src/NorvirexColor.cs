/*
 * Stores an RGB colour as three bytes (0 to 255 each), serialized as red, green and blue elements.
 */
namespace Norvirex
{
    public struct NorvirexColor
    {
        // set the structure's internal variables

        public byte red;
        public byte green;
        public byte blue;
        public NorvirexColor(byte _red, byte _green, byte _blue)
        {
            this.red = _red;
            this.green = _green;
            this.blue = _blue;
        }
    }
}
