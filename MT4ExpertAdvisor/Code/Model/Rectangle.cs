/*
 * Sequential layout keeps the four ints in left, top, right, bottom order for native calls.
 */
using System.Runtime.InteropServices;

namespace MT4ExpertAdvisor.Code.Model
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangle
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
