/*
 * One cell of the calendar grid: its date, the weekday and day number derived from it, and display
 * settings. The view model fills these values in; a null Events means the day has no events.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace Ixroro.WPForme
{
    public class EventsCalDay
    {
        private DateTime _dayDate;

        public EventsCalDay()
        {
            Events = null;
            Background = System.Windows.Media.Brushes.White;
        }

        public Brush Background { get; set; }
        public DateTime DayDate { get { return _dayDate; } set { _dayDate = value; } }
        public DayOfWeek DayName { get { return (_dayDate.DayOfWeek); } }
        public Int32 DayNum { get { return (_dayDate.Day); } }
        public string Events { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }

    }
}
