using System.Collections.Generic;

namespace CstmFrickBrd.Util
{
    /// <summary>
    /// Inclusive range test with the default comparer: IsBetween(5, 1, 5) is true. For ordinary
    /// ordered types it returns false for any item when start is greater than end.
    /// </summary>
    public static class UtilMath
    {
        public static bool IsBetween<T>(T item, T start, T end)
        {
            return Comparer<T>.Default.Compare(item, start) >= 0
                && Comparer<T>.Default.Compare(item, end) <= 0;
        }
    }
}
