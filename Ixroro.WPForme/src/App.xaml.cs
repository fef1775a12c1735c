/*
 * Sets the thread culture and UI culture to French (France) and makes WPF elements use that
 * language, then calls SingleInstance.Make, and only then lets base startup run.
 */
using System.Windows;
using System.Globalization;
using System.Threading;
using System.Windows.Markup;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            CultureInfo culture = new CultureInfo("fr-FR");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // WPF formats bindings with an element's Language, which defaults to en-US rather than
            // the thread culture, so this default metadata override is needed for French
            // formatting.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                   typeof(FrameworkElement),
                   new FrameworkPropertyMetadata(
                   XmlLanguage.GetLanguage(
                   CultureInfo.CurrentCulture.IetfLanguageTag)));

            Ixroro.WPF.SingleInstance.Make();

            base.OnStartup(e);
        }
    }
}
