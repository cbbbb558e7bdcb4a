/*
 * Turns a path template into a full path. It first replaces [Organization] and [ApplicationName]
 * with the brand's Manufacturer and ApplicationName. It then replaces one [SpecialFolder]
 * placeholder with that folder's path, or otherwise combines the template with the application
 * base directory. Finally Path.GetFullPath normalizes the result. Building the placeholder table
 * reads BrandInfo, so BrandInfo's static constructor runs first.
 */
namespace QUAREVIA.Trader.Brand
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public static class PathConverter
    {
        private const string ORGANIZATION = "[Organization]";
        private const string APPLICATION_NAME = "[ApplicationName]";

        private static readonly IDictionary<string, string> _placeHolders;

        static PathConverter()
        {
            _placeHolders = new Dictionary<string, string>
                                {
                                    {ORGANIZATION, BrandInfo.Manufacturer}, 
                                    {APPLICATION_NAME, BrandInfo.ApplicationName}
                                };
        }

        public static string Convert(string pathTemplate)
        {
            // Empty strings are rejected too, also with ArgumentNullException.
            if (string.IsNullOrEmpty(pathTemplate))
                throw new ArgumentNullException("pathTemplate");

            string path = pathTemplate;
            path = replacePredefinedPlaceholders(path);
            path = replaceSpecialFolder(path);

            return Path.GetFullPath(path);
        }

        private static string replacePredefinedPlaceholders(string pathTemplate)
        {
            StringBuilder builder = new StringBuilder(pathTemplate);

            foreach (KeyValuePair<string, string> kvp in _placeHolders)
                builder.Replace(kvp.Key, kvp.Value);

            return builder.ToString();
        }

        private static string replaceSpecialFolder(string pathTemplate)
        {
            // Only the first special-folder placeholder found, in enum order, is replaced, and the
            // method returns at once. So "[ApplicationData]\Logs" becomes the application-data
            // folder plus \Logs and is never combined with the application base.
            foreach (Environment.SpecialFolder specialFolder in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string specialFolderTemplate = string.Format("[{0}]", specialFolder);

                if (pathTemplate.IndexOf(specialFolderTemplate) < 0)
                    continue;

                string specialFolderPath = Environment.GetFolderPath(specialFolder);

                return pathTemplate.Replace(specialFolderTemplate, specialFolderPath);
            }

            // With no special-folder placeholder, a relative template is placed under the
            // application base: "Logs\app.log" becomes "<ApplicationBase>\Logs\app.log"; an
            // absolute template is kept as it is.
            string applicationDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            return Path.Combine(applicationDirectory, pathTemplate);

        }
    }
}
