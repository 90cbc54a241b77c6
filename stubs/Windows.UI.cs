// Stand-in for the Windows Runtime's Windows.UI colour types.
namespace Windows.UI
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;
    }
}
