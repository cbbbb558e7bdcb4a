/*
 * Loads branding and feature settings once, in the static constructor, from the resource set named
 * after this namespace plus ".Brand", and exposes them as read-only statics. Missing or unparsable
 * entries fall back to defaults: false or 0 for flags and numbers, empty arrays for keys, a
 * built-in format or address where one is given, and null for the symbol list and the subscription
 * limit. Icons and logos come from embedded manifest resources; the icon and its 16x16 image are
 * cached after the first successful load. UpdateHelpUrl rewrites the help address later, inserting
 * the UI culture.
 */
namespace QUAREVIA.Trader.Brand
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Resources;

    public static class BrandInfo
    {
        private const String DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT = "{0} ({1}: {2})";

        private const String DEFAULT_UI_CULTURE = "en-US";

        // Part of target help URL after which the UI culture segment is inserted
        private const String QUAREVIA_HELP_URL_OBLIGATORY_PART = "/SCHelp/";

        // Standard images size is themes is 16x16
        private static readonly Size CAPTIONS_IMAGE_SIZE = new Size(16, 16);

        // List of possible separators for default quoteboard symbols
        private static readonly Char[] QUOTEBOARD_SYMBOL_SEPARATORS = new[] { ',', ' ' };

        // UI-culture specific resources
        private static readonly ResourceManager _resources;

        /// <summary>
        /// These caches stay null until an embedded icon is found.
        /// </summary>
        private static Icon _partnerIcon;
        private static Image _partnerImage;

        public static String UEApplicationNamePrefix { get; private set; }
        public static readonly String ApplicationTitle;
        public static readonly String SupportTitle;
        public static readonly String PartnerWebsiteUrl;
        public static readonly String PartnerPhone;
        public static readonly String PartnerEmail;
        public static readonly String PartnerOrganization;
        public static readonly String Manufacturer;
        public static readonly String ApplicationName;
        public static readonly Int32 PrivateLabelId;
        public static readonly String PrivateLabelName;
        public static readonly String UICulture;
        public static readonly String CustomAboutInfo;
        public static readonly String Agreement;
        public static readonly String SettingsAndLogsFolderTemplate;
        public static readonly String AccountDisplayNameFormat;
        public static readonly String RequestDemoLoginAdditionalInfo;
        public static readonly String TranslationUrlTemplate;

        /// <summary>Resources collection for UICuture</summary>
        public static ResourceManager Resources
        {
            get { return _resources; }
        }

        public static readonly Boolean ShowApiHelp;
        public static readonly Boolean ShowQUAREVIALabsLink;
        public static readonly Boolean IsCQGLABSSpecial;
        public static readonly Boolean IsComApiDisabledForActiveX;
        public static readonly Boolean IsOnlineHelpDisabled;

        /// <summary>
        /// This value is used until UpdateHelpUrl replaces it.
        /// </summary>
        private static String _helpUrl = "http://www.tradingvendor.example";
        private static readonly String _symbolListUrl;
        private static readonly Byte _symbolsDialect;
        /// <summary>
        /// Both arrays are decoded from base64 resources. Each is empty when its entry is missing
        /// or not valid base64, and an empty array turns AutoLogonOnly off.
        /// </summary>
        public static readonly Byte[] RSAModulus;
        public static readonly Byte[] RSAExponent;
        public static readonly Boolean AutoLogonOnly;
        /// <summary>
        /// Null, rather than 0, when the resource is missing or is not an integer.
        /// </summary>
        public static readonly Int32? DomSubscriptionLimit;

        /// <summary>
        /// Enumeration  
        /// that returns string ids of quoteboard symbols by Default. Null if not defined.
        /// </summary>
        public static IEnumerable<String> DefaultQuoteboardSymbols { get; private set; }

        /// <summary>
        /// Returns true if UICulture corresponds to a default culture UI
        /// </summary>
        public static Boolean IsDefaultCulture
        {
            // Uses ordinal, case-sensitive equality, so a culture name with different casing does
            // not count as the default.
            get { return UICulture == DEFAULT_UI_CULTURE; }
        }

        public static Boolean HasCustomAboutInfo
        {
            get { return !String.IsNullOrEmpty(CustomAboutInfo); }
        }

        public static Boolean HasAgreement
        {
            get { return !String.IsNullOrEmpty(Agreement); }
        }

        public static Icon PartnerIcon
        {
            get
            {
                // Looks for the embedded Application.ico under this namespace. If it is absent,
                // the field stays null and the lookup repeats on every get.
                if (_partnerIcon == null)
                {

                    Type type = typeof(BrandInfo);

                    Stream partnerIconStream = type.Assembly.GetManifestResourceStream(type.Namespace + ".Application.ico");

                    if (partnerIconStream != null)
                        _partnerIcon = new Icon(partnerIconStream);
                }

                return _partnerIcon;
            }
        }

        public static Image PartnerImage
        {
            get
            {
                // Builds the 16x16 image from the icon once, and stays null while there is no
                // icon.
                if (_partnerImage == null && PartnerIcon != null)
                {
                    // Requests the 16x16 variant of the icon, and resizes the bitmap only if the
                    // icon returns a different size.
                    using (Icon icon = new Icon(PartnerIcon, CAPTIONS_IMAGE_SIZE))
                        _partnerImage = resizeImage(icon.ToBitmap(), CAPTIONS_IMAGE_SIZE);
                }

                return _partnerImage;
            }
        }

        public static Image PartnerLogo
        {
            get
            {
                Type type = typeof(BrandInfo);

                // Unlike the icon, the logo is read on every get, and each get returns a new
                // Image. A missing or empty resource gives null.
                Stream partnerLogoStream = type.Assembly.GetManifestResourceStream(type.Namespace + ".Logo.bmp");

                if (partnerLogoStream == null || partnerLogoStream.Length == 0)
                    return null;

                return Image.FromStream(partnerLogoStream);
            }
        }

        public static Image PartnerSmallLogo
        {
            get
            {
                Type type = typeof(BrandInfo);

                // Uses the same lookup as PartnerLogo, with SmallLogo.bmp.
                Stream partnerLogoStream = type.Assembly.GetManifestResourceStream(type.Namespace + ".SmallLogo.bmp");

                if (partnerLogoStream == null || partnerLogoStream.Length == 0)
                    return null;

                return Image.FromStream(partnerLogoStream);
            }
        }

        public static string SymbolListUrl
        {
            get { return _symbolListUrl; }
        }

        public static Byte SymbolsDialect
        {
            get { return _symbolsDialect; }
        }

        public static String HelpUrl
        {
            get { return _helpUrl; }
        }

        /// <summary>
        /// The ResourceManager must be created first because every later assignment reads through
        /// Resources. GetString returns null for a missing key, and the parses below turn that null
        /// into a default.
        /// </summary>
        static BrandInfo()
        {
            Type type = typeof(BrandInfo);

            _resources = new ResourceManager(string.Format("{0}.Brand", type.Namespace), type.Assembly);

            ApplicationTitle = Resources.GetString("ApplicationTitle");
            SupportTitle = Resources.GetString("PartnerSupportTitle");
            PartnerWebsiteUrl = Resources.GetString("PartnerWebsite");
            PartnerPhone = Resources.GetString("PartnerPhone");
            PartnerEmail = Resources.GetString("PartnerEmail");
            PartnerOrganization = Resources.GetString("PartnerOrganization");
            Manufacturer = Resources.GetString("Manufacturer");
            ApplicationName = Resources.GetString("ApplicationName");

            // If parsing fails, TryParse leaves PrivateLabelId at 0.
            Int32.TryParse(Resources.GetString("PrivateLabel"), out PrivateLabelId);

            PrivateLabelName = Resources.GetString("PrivateLabelName");
            TranslationUrlTemplate = Resources.GetString("TranslationUrlTemplate");
            UICulture = Resources.GetString("UICulture");
            CustomAboutInfo = Resources.GetString("CustomAboutInfo");
            RequestDemoLoginAdditionalInfo = Resources.GetString("RequestDemoLoginAdditionalInfo");
            Agreement = Resources.GetString("Agreement");
            SettingsAndLogsFolderTemplate = Resources.GetString("SettingsLogsFolderTemplate");
            // A missing entry falls back to a built-in symbol list address.
            _symbolListUrl = Resources.GetString("SymbolListUrl") ?? "http://www.tradingvendor.example/partners/exchanges/symbols";
            Byte.TryParse(Resources.GetString("SymbolsDialect"), out _symbolsDialect);

            RSAModulus = getByteArray("RSAModulus");
            RSAExponent = getByteArray("RSAExponent");

            // Auto-logon only is on when both key parts decoded to non-empty arrays, so RSAModulus
            // and RSAExponent must be assigned before this line.
            AutoLogonOnly = RSAModulus.Length > 0 && RSAExponent.Length > 0;

            DefaultQuoteboardSymbols = getDefaultQuoteboardSymbols();

            UEApplicationNamePrefix = Resources.GetString("UEApplicationNamePrefix");
            string accountDisplayNameFormat = Resources.GetString("AccountDisplayNameFormat");

            // An empty or missing format falls back to the default. Otherwise the format is
            // trial-run with three empty arguments. A format that is malformed or references an
            // index above 2, such as "{0} ({3})", throws FormatException and also falls back.
            if (string.IsNullOrEmpty(accountDisplayNameFormat))
                AccountDisplayNameFormat = DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT;
            else
            {
                try
                {
                    string.Format(accountDisplayNameFormat, string.Empty, string.Empty, string.Empty);
                    AccountDisplayNameFormat = accountDisplayNameFormat;
                }
                catch (FormatException)
                {
                    AccountDisplayNameFormat = DEFAULT_ACCOUNT_DISPLAY_NAME_FORMAT;
                }
            }

            // Each flag stays false unless its resource parses as a Boolean; "True" and "false"
            // both parse in any letter case.
            Boolean.TryParse(Resources.GetString("ShowApiHelp"), out ShowApiHelp);
            Boolean.TryParse(Resources.GetString("IsOnlineHelpDisabled"), out IsOnlineHelpDisabled);
            Boolean.TryParse(Resources.GetString("ShowQUAREVIALabsLink"), out ShowQUAREVIALabsLink);
            Boolean.TryParse(Resources.GetString("Labs"), out IsCQGLABSSpecial);
            Boolean.TryParse(Resources.GetString("IsComApiDisabledForActiveX"), out IsComApiDisabledForActiveX);
            
            int domSubscriptionLimit;

            DomSubscriptionLimit = 
                int.TryParse(Resources.GetString("DomSubscriptionLimit"), out domSubscriptionLimit) 
                    ? (int?)domSubscriptionLimit 
                    : default(int?);
        }

        /// <summary>
        /// helpUrl must be an absolute URI, or the Uri constructor throws. When it contains
        /// "/SCHelp/", UICulture plus a slash is inserted before the first occurrence of the last
        /// path segment, so ".../SCHelp/index.htm" with en-US becomes ".../SCHelp/en-US/index.htm".
        /// Any other address is stored unchanged.
        /// </summary>
        public static void UpdateHelpUrl(String helpUrl)
        {
            Uri uri = new Uri(helpUrl);
            if (uri.Segments.Length > 0 && helpUrl.Contains(QUAREVIA_HELP_URL_OBLIGATORY_PART))
            {
                _helpUrl = helpUrl.Insert(helpUrl.IndexOf(uri.Segments[uri.Segments.Length - 1]), UICulture + "/");
            }
            else
            {
                _helpUrl = helpUrl;
            }
        }

        private static Byte[] getByteArray(String resourceName)
        {
            try
            {
                // A missing resource becomes an empty string, which decodes to an empty array.
                // Invalid base64 throws FormatException, which also yields an empty array.
                return Convert.FromBase64String(Resources.GetString(resourceName) ?? String.Empty);
            }
            catch (FormatException)
            {
                return new Byte[0];
            }
        }

        /// <summary>
        /// Splits on commas and spaces and drops empty pieces, so "A, B" gives A and B. A missing
        /// or empty entry gives null rather than an empty list.
        /// </summary>
        private static IEnumerable<String> getDefaultQuoteboardSymbols()
        {
            String s = Resources.GetString("DefaultQuoteboardSymbols");

            if (String.IsNullOrEmpty(s))
            {
                return null;
            }
            else
            {
                return s.Split(QUOTEBOARD_SYMBOL_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>Resizes an image</summary>
        /// <param name="image">Image to be resized</param>
        /// <param name="size">New size of the image</param>
        /// <returns>Resized image or original image if new size is equal to the original size</returns>
        private static Image resizeImage(Image image, Size size)
        {
            // Ensure image is not resized unnecessarily
            if (image.Size == size)
                return image;

            // Draws the source onto a new bitmap of the target size using high-quality bicubic
            // interpolation.
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                graphics.DrawImage(image, 0, 0, result.Width, result.Height);
            }

            return result;
        }
    }
}
