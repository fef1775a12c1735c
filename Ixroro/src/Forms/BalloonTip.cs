/*
 * Immutable holder for a balloon notification's title, message, icon and display timeout: the
 * constructor fixes all four, defaulting the icon to ToolTipIcon.None and the timeout to 3000, and
 * read-only properties expose them.
 */
using System.Windows.Forms;

namespace Ixroro.Forms
{
    public class BalloonTip
    {
        private int _timeout;
        private string _title;
        private string _message;
        private ToolTipIcon _icon;

        public BalloonTip(string title, string message, ToolTipIcon icon = ToolTipIcon.None, int timeout = 3000)
        {
            this._timeout = timeout;
            this._title = title;
            this._message = message;
            this._icon = icon;
        }
        public ToolTipIcon Icon
        {
            get
            {
                return this._icon;
            }
        }
        public string Message
        {
            get
            {
                return this._message;
            }
        }
        public int Timeout
        {
            get
            {
                return this._timeout;
            }
        }
        public string Title
        {
            get
            {
                return this._title;
            }
        }
    }
}
