using System;

namespace CyviNo.IO
{
    public static class Utilities
    {
        private static readonly string[] suffixes = { "bytes", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// 1536 gives "1.50 KB"; sizes under 1 KB stay in bytes.
        /// </summary>
        public static string CalculateBytesSuffix(double bytes)
        {
            double value = bytes;
            int suffix = 0;
            while (System.Math.Abs(value) >= 1024 && suffix < suffixes.Length - 1)
            {
                value /= 1024;
                suffix++;
            }
            return suffix == 0 ? $"{bytes:n0} {suffixes[0]}" : $"{value:0.00} {suffixes[suffix]}";
        }

        /// <summary>
        /// Bytes done of the total and the rate so far, for example "1.00 MB of 2.00 MB (512.00 KB/s)".
        /// </summary>
        public static string CalculateFileCopyProgress(long elapsedMilliseconds, long bytesCopied, long bytesTotal)
        {
            long perSecond = elapsedMilliseconds > 0 ? bytesCopied * 1000 / elapsedMilliseconds : 0;
            return $"{CalculateBytesSuffix(bytesCopied)} of {CalculateBytesSuffix(bytesTotal)} ({CalculateBytesSuffix(perSecond)}/s)";
        }
    }
}
