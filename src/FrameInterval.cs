/*
 * Holds an inclusive pair of frame indices marking one animation's frames.
 */
namespace Ascend
{
    public struct FrameInterval
    {
        public FrameInterval(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start;
        public int End;
    }
}
