/*
 * Before the base startup runs, sets the culture that the OptiSet.Language resource class uses to
 * German, so its localized strings resolve in that culture. Both SetLanguageDictionary overloads
 * map a culture name to a CultureInfo, and any name other than "de-DE" or "en-US" falls back to
 * "en-US". The parameterless overload reads the name from the current thread's culture.
 */
using OptiSet.Language;
using System.Windows;

namespace OptiSet
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before base.OnStartup so that handlers of the Startup event already see the
            // chosen resource culture.
            SetLanguageDictionary("de-DE");
            base.OnStartup(e);
        }
        /// <summary>
        /// Set the language from the current culture
        /// String based
        /// </summary>
        private void SetLanguageDictionary()
        {
            // CultureInfo.ToString yields the culture name, so "de-AT" matches neither case and
            // ends in the default branch with en-US.
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "de-DE":
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("de-DE");
                    break;
                case "en-US":
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                    break;
                default:
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                    break;
            }
        }
        /// <summary>
        /// Set the language Dictionary from param
        /// </summary>
        private void SetLanguageDictionary(string Language)
        {
            // The match is exact and case-sensitive, so "de-de" also falls through to en-US.
            switch (Language)
            {
                case "de-DE":
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("de-DE");
                    break;
                case "en-US":
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                    break;
                default:
                    OptiSet.Language.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                    break;
            }
        }
    }
}
