/*
 * A calendar event stored in XML under the element name Event, with colour, date, description and
 * two flags. The default constructor sets the current time and a white background; the other
 * constructors chain to it and override the date and then the colour.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media;
using Ixroro.XML;

namespace Ixroro.WPForme
{
    [XmlRoot("Event")]
    public class EventsCalEvent
    {
        public EventsCalEvent()
        {
            Date = DateTime.Now;
            Background = Color.FromRgb(255, 255, 255);
        }

        public EventsCalEvent(DateTime date)
            : this()
        {
            Date = date;
        }

        public EventsCalEvent(DateTime date, Color backColor)
            : this(date)
        {
            Background = backColor;
        }

        /// <summary>
        /// The Type argument has XmlSerializer handle this Color element through
        /// XmlSerializerColor.
        /// </summary>
        [XmlElement("Background", Type = typeof(XmlSerializerColor))]
        public Color Background { get; set; }

        [XmlElement("Date")]
        public DateTime Date { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("IsRecurrent")]
        public bool IsRecurrent { get; set; }

        [XmlElement("IsShowed")]
        public bool IsShowed { get; set; }

    }
}
