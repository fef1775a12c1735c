/*
 * Holds one category's brushes, identifier, label, order and tiles for WPF binding, with
 * visibility derived from the tile count.
 */
namespace Ixroro.WPForme
{
    using System.Windows;
    using System.Windows.Media;

    public class BindingCategorie
    {
        public BindingCategorie()
        {
            Tuiles = new System.Collections.Generic.List<Tuile>();
        }

        public Brush BackColor { get; set; }

        public Brush ForeColor { get; set; }

        public int Id { get; set; }

        public string Lib { get; set; }

        public int Order { get; set; }

        public System.Collections.Generic.List<Tuile> Tuiles { get; set; }
        public Visibility Visible {
            get
            {
                // An empty tile list yields Collapsed, so the category takes no layout space.
                if (Tuiles.Count > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
    }
}
