using System;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// generic URI utility module.
    /// </summary>
    public static class UriUtil
    {
        /// <summary>
        /// Combines specified base URI and relative URI into one absolute URI.
        /// </summary>
        /// <param name="absoluteUri">The base URI that will be combined with the specified relative URI.</param>
        /// <param name="relativeUri">The relative URI to combine with the specified absolute URI.</param>
        /// <returns>absolute URI.</returns>
        /// <remarks>
        /// consists of two steps:
        /// 1. make sure that absolute URI ends with a slash.
        /// 2. create URI using resulting absolute and relative URIs.
        /// </remarks>
        /// <exception cref="InvalidOperationException">if something goes wrong.</exception>
        public static Uri Combine(string absoluteUri, string relativeUri)
        {
            try
            {
                return new Uri(new Uri(EnsureAbsoluteUriEndWithSlash(absoluteUri)), relativeUri);
            }
            catch (Exception e)
            {
                // These are rethrown as they are rather than wrapped; every other failure becomes
                // InvalidOperationException with both inputs in the message.
                if (e is System.Threading.ThreadAbortException || e is StackOverflowException || e is OutOfMemoryException)
                {
                    throw;
                }
                throw new InvalidOperationException(string.Format("Failed to combine '{0}' and '{1}'.", absoluteUri, relativeUri), e);
            }
        }

        /// <summary>
        /// Ensure that absolute URI ends with / (slash).
        /// </summary>
        /// <param name="absoluteUri">specifies a URI</param>
        /// <returns>absolute URI</returns>
        public static string EnsureAbsoluteUriEndWithSlash(string absoluteUri)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(absoluteUri, "absoluteUri");
            // Ordinal comparison, so the result does not depend on the culture.
            if (absoluteUri.EndsWith("/",  StringComparison.Ordinal))
            {
                return absoluteUri;
            }
            return absoluteUri + @"/";
        }
    }
}
