namespace CyviNo.Utility
{
    public static class Math
    {
        /// <summary>
        /// count as a whole percentage of total, rounded down; 0 when total is 0.
        /// </summary>
        public static int Percentage(long count, long total)
        {
            return total == 0 ? 0 : (int)(count * 100 / total);
        }
    }
}
