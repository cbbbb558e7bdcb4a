using System;

namespace V.DB
{
    public static class KillExtensions
    {
        /// <summary>
        /// Disposes what is there; a null reference is left alone.
        /// </summary>
        public static void Kill(this IDisposable disposable)
        {
            disposable?.Dispose();
        }
    }
}
