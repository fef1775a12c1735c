/*
 * Holds one software entry's authorisation and block state for display. Setting AutoriseClient
 * picks a black brush for true and a red one for false, exposed as ForeColor. Setting BlockLog
 * swaps a null for a default record with no reason and sets Blocked when the record's reason is
 * not none. This setter never resets Blocked to false.
 */
using System.Drawing;
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;

namespace Ixroro.SVC.Manager
{
    public class LogRight
    {
        bool _autoriseClient;
      
        BlockLog _blockLog;
        /// <summary>
        /// ForeColor stays null until AutoriseClient is first assigned.
        /// </summary>
        Brush _foreColor;

        public bool AutoriseClient
        {
            get { return _autoriseClient; }
            set
            {
                _foreColor = Brushes.Black;
                if (value == false)
                {
                    _foreColor = Brushes.Red;
                }
                _autoriseClient = value;
            }
        }

        public bool AutoriseUser { get; set; }
        public bool Blocked { get; set; }

        public BlockLog BlockLog
        {
            get
            {
                return _blockLog;
            }
            set
            {
                _blockLog = value;
                if (_blockLog == null)
                {
                    // Reads Logiciel.Id, so Logiciel must already be assigned before a null block
                    // record is passed.
                    _blockLog = new BlockLog(Logiciel.Id, Reason.Aucune);
                    return;
                }

                if (_blockLog.Motif != Reason.Aucune)
                {
                    Blocked = true;
                }
            }
        }
        public Brush ForeColor { get { return _foreColor; } }

        public Log Logiciel { get; set; }
    }
}
