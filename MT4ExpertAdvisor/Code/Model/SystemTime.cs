/*
 * Holds a date and time as eight 16-bit fields at fixed byte offsets, 16 bytes in all, in the
 * field order of the Win32 SYSTEMTIME structure.
 */
using System;
using System.Runtime.InteropServices;


namespace MT4ExpertAdvisor.Code.Model
{
    [StructLayout(LayoutKind.Explicit)]
    public struct SystemTime
    {
        [FieldOffset(0)] public short Year;
        [FieldOffset(2)] public short Month;
        [FieldOffset(4)] public short DayOfWeek;
        [FieldOffset(6)] public short Day;
        [FieldOffset(8)] public short Hour;
        [FieldOffset(10)] public short Minute;
        [FieldOffset(12)] public short Second;
        [FieldOffset(14)] public short Milliseconds;
    }
}
