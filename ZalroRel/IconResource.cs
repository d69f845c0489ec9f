/*
 * Exposes the application's icons as static string properties holding relative resource URIs,
 * grouped by where they appear: the left and top tool bars, the parameter list and dialogs. Most
 * properties pass a path under Resources/Images to GetPath, which prefixes it with this assembly's
 * component URI. The dialog properties instead return site-relative paths directly. GetImage takes
 * either form of string, resolves it as a relative URI through the application's resource lookup
 * and decodes it as a PNG. The class holds no state, so the properties and GetImage can be called
 * in any order.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalroRel.Interaction;
using ZalroRel.ViewModels;

namespace ZalroRel
{
    /// <summary>
    /// Provides access to the icons used in the app.
    /// </summary>
    public static class IconResource {

        #region Left Tool Bar

        /// <summary>
        /// Each getter calls GetPath on every read and builds a new string; nothing is cached, so
        /// the path string is rebuilt each time a binding reads it.
        /// </summary>
        public static string Drive16 {
            get { return GetPath("Resources/Images/Drive16.png"); }
        }

        public static string Drive32 {
            get { return GetPath("Resources/Images/Drive32.png"); }
        }

        public static string Download16 {
            get { return GetPath("Resources/Images/Download16.png"); }
        }

        public static string Download32 {
            get { return GetPath("Resources/Images/Download32.png"); }
        }

        public static string Upload16 {
            get { return GetPath("Resources/Images/Upload16.png"); }
        }

        public static string Upload32 {
            get { return GetPath("Resources/Images/Upload32.png"); }
        }

        public static string SerialPort16 {
            get { return GetPath("Resources/Images/SerialPort16.png"); }
        }

        public static string SerialPort32 {
            get { return GetPath("Resources/Images/SerialPort32.png"); }
        }

        public static string Convert16 {
            get { return GetPath("Resources/Images/Convert16.png"); }
        }

        public static string Convert32 {
            get { return GetPath("Resources/Images/Convert32.png"); }
        }

        public static string Firmware16 {
            get { return GetPath("Resources/Images/Firmware16.png"); }
        }

        public static string Firmware32 {
            get { return GetPath("Resources/Images/Firmware32.png"); }
        }

        public static string About16 {
            get { return GetPath("Resources/Images/About16.png"); }
        }

        public static string About32 {
            get { return GetPath("Resources/Images/About32.png"); }
        }

        #endregion

        #region Top Tool Bar

        /// <summary>
        /// As in the left tool bar, each icon comes as a pair that differs only by the 16 or 32
        /// suffix in the file name, so adding an icon means adding both properties.
        /// </summary>
        public static string Print16 {
            get { return GetPath("Resources/Images/Print16.png"); }
        }

        public static string Print32 {
            get { return GetPath("Resources/Images/Print32.png"); }
        }

        public static string Save16 {
            get { return GetPath("Resources/Images/Save16.png"); }
        }

        public static string Save32 {
            get { return GetPath("Resources/Images/Save32.png"); }
        }

        public static string Open16 {
            get { return GetPath("Resources/Images/Open16.png"); }
        }

        public static string Open32 {
            get { return GetPath("Resources/Images/Open32.png"); }
        }

        public static string Settings16 {
            get { return GetPath("Resources/Images/Settings16.png"); }
        }

        public static string Settings32 {
            get { return GetPath("Resources/Images/Settings32.png"); }
        }

        public static string Exit16 {
            get { return GetPath("Resources/Images/Exit16.png"); }
        }

        public static string Exit32 {
            get { return GetPath("Resources/Images/Exit32.png"); }
        }

        public static string Help16 {
            get { return GetPath("Resources/Images/Help16.png"); }
        }

        public static string Help32 {
            get { return GetPath("Resources/Images/Help32.png"); }
        }

        #endregion

        #region Parameter List

        /// <summary>
        /// Parameter list icons exist only in the 16 variant.
        /// </summary>
        public static string ItemNumeric16 {
            get { return GetPath("Resources/Images/ItemNumeric16.png"); }
        }

        public static string ItemList16 {
            get { return GetPath("Resources/Images/ItemList16.png"); }
        }

        public static string ItemLogic16 {
            get { return GetPath("Resources/Images/ItemLogic16.png"); }
        }

        public static string ItemLogicConf16 {
            get { return GetPath("Resources/Images/ItemLogicConf16.png"); }
        }

        public static string ItemLogicFunc16 {
            get { return GetPath("Resources/Images/ItemLogicFunc16.png"); }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Unlike the other GetPath properties, this one names favicon.ico at the component root
        /// rather than a PNG under Resources/Images.
        /// </summary>
        public static string JaltadexLogo {
            get { return GetPath("favicon.ico"); }
        }

        /// <summary>
        /// These icons use site-relative paths without the component prefix, unlike the
        /// GetPath-based properties.
        /// </summary>
        public static string dialog_error {
            get { return @"/Resources/Images/dialog-error.png"; }
        }

        public static string dialog_information {
            get { return @"/Resources/Images/dialog-information.png"; }
        }

        public static string dialog_warning {
            get { return @"/Resources/Images/dialog-warning.png"; }
        }

        /// <summary>
        /// The file name spells "applications" with an s and uses hyphens, so the property name
        /// cannot be used to derive the path.
        /// </summary>
        public static string application_system_16 {
            get { return @"/Resources/Images/applications-system-16.png"; }
        }

        public static string application_system_32 {
            get { return @"/Resources/Images/applications-system-32.png"; }
        }

        #endregion

        #region Get Image and Path

        /// <summary>
        /// Builds a pack-style relative URI into this assembly, e.g. "Resources/Images/Open16.png"
        /// becomes "/ZalroRel;component/Resources/Images/Open16.png".
        /// </summary>
        private static string GetPath(params string[] path) {

            // The prefix names the ZalroRel assembly, so every GetPath result resolves only while
            // the resources are compiled into an assembly with that name.
            string value = "/ZalroRel;component/";
            // The parts are joined with no separator, so a call with "Resources/Images" and
            // "Open16.png" would give "/ZalroRel;component/Resources/ImagesOpen16.png"; every
            // caller here passes a single complete path.
            foreach (string p in path) {
                value += p;
            }
            // With no arguments the loop never runs and only the prefix is returned.
            return value;
        }

        /// <summary>
        /// Returns a <see cref="ImageSource"/> of the specified <param name="resource"></param>.
        /// </summary>
        /// <param name="resource">The path to the resource.</param>
        /// <returns></returns>
        public static ImageSource GetImage(string resource) {

            // OnLoad caches the pixels on construction, so the resource stream is closed after
            // this call.
            using (var stream = App.GetResourceStream(new System.Uri(resource, System.UriKind.Relative)).Stream)
            {
                // The decoder expects PNG data; every path property here names a .png file except
                // JaltadexLogo, which names an .ico.
                PngBitmapDecoder source = new PngBitmapDecoder(
                    stream,
                    BitmapCreateOptions.None,
                    BitmapCacheOption.OnLoad);

                // Only the first frame is returned.
                return source.Frames[0];
            }
        }
        #endregion
    }
}
