/*
 * A chat message that keeps its content, the side it is aligned to, a sender icon path and the
 * time it was created. The sender decides the side and icon: Client gives "Right" with the user
 * icon, and Tech gives "Left" with the buoy image. The field defaults already match Tech. All
 * properties are read-only once built.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Ixroro.WPForme
{
    public class Message
    {

        public enum Sender
        {
            Client, Tech
        };

        public string Content { get { return _content; } }
        public DateTime DateHeure { get { return _dateHeure; } }
        public string From { get { return (_from); } }
        public string FromImg { get { return (_fromImg); } } 

        private String _content = "";
        private String _from = "Left";
        private DateTime _dateHeure;
        private string _fromImg = "images/bouee_transparente.png";

        #region Constructor

        public Message(Sender from, String content)
        {
            switch (from)
            {
                case Sender.Client:
                    _from = "Right";
                    _fromImg = "images/icons8-User.png";
                    break;
                case Sender.Tech:
                    _from = "Left";
                    _fromImg = "images/bouee_transparente.png";
                    break;
            }
            _content = content;
            // DateHeure records the moment the object is constructed.
            _dateHeure = DateTime.Now;
        }
        #endregion
    }
}
