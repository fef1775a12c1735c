/*
 * Mouse handlers for a carousel user control. The handlers act on its UcCarrousselVM DataContext
 * and on the hosting window's MainViewModel. The arrow labels step InfoIndex, the read label
 * removes the current Info and records its Id as read, the image opens its Tag URL in the browser,
 * and the delay label collapses the info panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixroro.SVC.Update.XML;

namespace Ixroro.WPForme
{
    /// <summary>
    /// Logique d'interaction pour UcCarroussel.xaml
    /// </summary>
    public partial class UcCarroussel : UserControl
    {
        public UcCarroussel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each arrow handler does nothing when DataContext is not a UcCarrousselVM.
        /// </summary>
        private void lblPrevious_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UcCarrousselVM vm = this.DataContext as UcCarrousselVM;

            if (vm != null)
                vm.InfoIndex--;            
        }
        private void lblNext_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UcCarrousselVM vm = this.DataContext as UcCarrousselVM;

            if (vm != null)
                    vm.InfoIndex++;
        }
        private void lblRead_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UcCarrousselVM vm = this.DataContext as UcCarrousselVM;

            if (vm != null)
            {
                Info info = vm.InfoCourante;
                if (info != null)
                {
                    // The Info is removed from FluxInfos before MainViewModel records its Id as
                    // read.
                    vm.FluxInfos.Remove(info);

                    (Window.GetWindow(this).DataContext as MainViewModel).SetInfoReaded(info.Id);

                    // The parent Border is hidden once no item remains.
                    if (vm.FluxInfos.Count == 0)
                        (this.Parent as Border).Visibility = Visibility.Hidden;

                    // The index steps back after the removal, so with [a,b,c] at index 1, reading
                    // b leaves [a,c] and index 0, which shows a.
                    vm.InfoIndex--;
                }
            }

            // Marking the event handled stops the MouseDown from bubbling to parent elements.
            e.Handled = true;
        }

        private void imgHyperlink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string url = ((Image)sender).Tag.ToString();
            System.Uri uri;
            // Only absolute http or https URIs pass, so text with no scheme fails the parse and is
            // ignored. Start failures are swallowed.
            if (!string.IsNullOrEmpty(url)
                && System.Uri.TryCreate(url.Trim(), System.UriKind.Absolute, out uri)
                && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo();
                    sInfo.FileName = "explorer.exe";
                    sInfo.Arguments = uri.AbsoluteUri;
                    System.Diagnostics.Process.Start(sInfo);
                }
                catch { }
            }
        }
        /// <summary>
        /// This hides the panel without marking any item read.
        /// </summary>
        private void lblDelay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (Window.GetWindow(this).DataContext as MainViewModel).InfoPanelVisibility = Visibility.Collapsed;
        }
    }
}
