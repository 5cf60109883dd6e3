/*
 * Starts the application. It picks a culture from Settings.Default.language, applies it to
 * formatting, UI text and resource lookup, and then runs frmOpening.
 */
using DevExpress.XtraEditors;
using System;
using System.Threading;
using System.Windows.Forms;

namespace JALLETEC
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int dil = Settings.Default.language;
            string LanguageCode = "tr-TR";

            // Language 1 selects en-US; 0 and any other value select tr-TR.
            if (dil == 0) LanguageCode = "tr-TR";
            else if (dil == 1) LanguageCode = "en-US"; 
            else LanguageCode = "tr-TR"; 

            // The culture is set before Application.Run so that the first form already uses the
            // chosen language.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(LanguageCode);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LanguageCode);
            Localizations.Localization.Culture = new System.Globalization.CultureInfo(LanguageCode);

            Application.Run(new frmOpening());
        }
    }
}
