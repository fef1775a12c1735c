/*
 * View model for a carousel of Info items: assigning the list may select its first item, and
 * setting the index clamps it and moves the current item to match.
 */
namespace Ixroro.WPForme
{
    using Ixroro.SVC.Update.XML;
    using Ixroro.WPF;
    using System.Collections.Generic;

    internal class UcCarrousselVM : BindableBase
    {
        private int _infoIndex = 0;

        public List<Info> FluxInfos
        {
            get
            {
                return _fluxInfos;
            }
            set
            {
                SetProperty(value, ref _fluxInfos, "FluxInfos");
                // Picks the first item only while the current one has Id 0; the index is left
                // unchanged.
                if (FluxInfos.Count > 0 && InfoCourante.Id == 0)
                {
                    SetProperty(FluxInfos[0], ref _infoCourante, "InfoCourante");
                }
            }
        }

        public Info InfoCourante
        {
            get
            {
                return _infoCourante;
            }
            set { SetProperty(value, ref _infoCourante, "InfoCourante"); }
        }

        public int InfoIndex
        {
            get
            {
                return _infoIndex;
            }
            set
            {
                int index = value;
                // With no items, the current item is reset to a new Info and the index keeps its
                // old value.
                if (FluxInfos.Count == 0)
                {
                    SetProperty(new Info(), ref _infoCourante, "InfoCourante");
                    return;
                }
                // Clamps into range: with three items, 5 becomes 2 and -1 becomes 0.
                if (index > FluxInfos.Count - 1)
                {
                    index = FluxInfos.Count - 1;
                }
                if (index < 0)
                {
                    index = 0;
                }
                SetProperty(index, ref _infoIndex, "InfoIndex");

                SetProperty(FluxInfos[index], ref _infoCourante, "InfoCourante");
            }
        }

        private List<Info> _fluxInfos = new List<Info>();
        private Info _infoCourante = new Info();
    }
}
