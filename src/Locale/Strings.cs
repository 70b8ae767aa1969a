using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BrilaLix.renviNo.Locale
{
    /// <summary>
    /// The localized table, from a key=value text resource embedded in the exe for each culture.
    /// Messages keep literal \n pairs; the callers turn them into newlines.
    /// </summary>
    public static class Strings
    {
        static Dictionary<string, string> sLocalizedString;

        public static string UninstallProductConfirmation { get { return sLocalizedString["UninstallProductConfirmation"]; } }
        public static string UninstallationFormMsg { get { return sLocalizedString["UninstallationFormMsg"]; } }
        public static string PreserveBSDataOnUninstall { get { return sLocalizedString["PreserveBSDataOnUninstall"]; } }

        /// <summary>
        /// Null means the current UI culture; a culture with no table falls back to en-US.
        /// </summary>
        public static Dictionary<string, string> InitLocalization(string locale)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream("Locale." + (locale ?? CultureInfo.CurrentUICulture.Name) + ".txt") ??
                            assembly.GetManifestResourceStream("Locale.en-US.txt");
            sLocalizedString = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        sLocalizedString[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
            return sLocalizedString;
        }
    }
}
