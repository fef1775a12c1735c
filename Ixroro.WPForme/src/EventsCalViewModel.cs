/*
 * Loads the user's events from a per-user XML file when constructed, then sets SelectedDate to
 * today. The SelectedDate setter builds a six-week grid starting on the Monday on or before the
 * 1st of that month. It sorts those days into seven weekday lists that the view binds to. Each day
 * is coloured white with no events, with the event's colour for one event, or with a horizontal
 * gradient of the event colours for several. The day also gets one "HH:mm description" line per
 * event, in time order. Changing ListeEvents has no visible effect until SelectedDate is assigned
 * again.
 */
using System;
using System.Collections.Generic;
using Ixroro.WPF;
using System.Windows.Media;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Xml;

namespace Ixroro.WPForme
{
    public class EventsCalViewModel : BindableBase
    {
        private List<EventsCalDay> _dimanche;
        public List<EventsCalDay> Dimanche
        {
            get { return _dimanche; }
            set { SetProperty(value, ref _dimanche, "Dimanche"); }
        }

        private List<EventsCalDay> _jeudi;
        public List<EventsCalDay> Jeudi
        {
            get { return _jeudi; }
            set { SetProperty(value, ref _jeudi, "Jeudi"); }
        }

        private List<EventsCalDay> _lundi;
        public List<EventsCalDay> Lundi
        {
            get { return _lundi; }
            set { SetProperty(value, ref _lundi, "Lundi"); }
        }

        private List<EventsCalDay> _mardi;
        public List<EventsCalDay> Mardi
        {
            get { return _mardi; }
            set { SetProperty(value, ref _mardi, "Mardi"); }
        }

        private List<EventsCalDay> _mercredi;
        public List<EventsCalDay> Mercredi
        {
            get { return _mercredi; }
            set { SetProperty(value, ref _mercredi, "Mercredi"); }
        }

        private string _monthNamePlusYear;
        public string MonthNamePlusYear
        {
            get { return _monthNamePlusYear; }
            // The month title is stored in upper case.
            set { SetProperty(value.ToUpper(), ref _monthNamePlusYear, "MonthNamePlusYear"); }
        }

        private List<EventsCalDay> _samedi;
        public List<EventsCalDay> Samedi
        {
            get { return _samedi; }
            set { SetProperty(value, ref _samedi, "Samedi"); }
        }

        private List<EventsCalDay> _vendredi;
        public List<EventsCalDay> Vendredi
        {
            get { return _vendredi; }
            set { SetProperty(value, ref _vendredi, "Vendredi"); }
        }

        public EventsCalViewModel()
        {
            this._dimanche = new List<EventsCalDay>();
            this._jeudi = new List<EventsCalDay>();
            this._lundi = new List<EventsCalDay>();
            this._mardi = new List<EventsCalDay>();
            this._mercredi = new List<EventsCalDay>();
            // The field is written directly here, skipping the setter's upper-casing; SelectedDate
            // below replaces it through the setter.
            this._monthNamePlusYear = DateTime.Now.ToString("MMMM") + " " + DateTime.Now.Year.ToString();
            this._samedi = new List<EventsCalDay>();
            this._vendredi = new List<EventsCalDay>();

            ListeEvents = new System.Collections.ObjectModel.ObservableCollection<EventsCalEvent>();
            _evtFileName = "C:\\euro\\events." + OSInfo.UserName + ".xml";
            XmlDocument document = new XmlDocument();
            // A null resolver keeps Load from fetching any external resource the file refers to.
            document.XmlResolver = null;
            if (File.Exists(_evtFileName))
            {
                object retour = null;

                document.Load(_evtFileName);
                // Converts the document root into an event collection through the out parameter.
                Utils.XMLNodeToObject(document.SelectSingleNode("/"), typeof(ObservableCollection<EventsCalEvent>), out retour);

                ListeEvents = (ObservableCollection<EventsCalEvent>)retour;
            }
            else
            {
                ListeEvents = new System.Collections.ObjectModel.ObservableCollection<EventsCalEvent>();
            }
            document = null;
            // Must come after ListeEvents is loaded, since the setter builds the grid from it.
            SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// A plain field that sends no change notification, which is why EventsCal reassigns
        /// SelectedDate after replacing it.
        /// </summary>
        public ObservableCollection<EventsCalEvent> ListeEvents;
        private string _evtFileName;

        private DateTime _selectedDate;
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // Stored before the grid is built, because the loop compares each day against
                // this.SelectedDate.
                SetProperty(value, ref _selectedDate, "SelectedDate");
                this.MonthNamePlusYear = value.ToString("MMMM") + " " + value.Year;

                DateTime startOfMonth = new DateTime(value.Year, value.Month, 1);

                // Offset back to the Monday on or before the 1st. Monday is 1 and Sunday 0: a month
                // starting Wednesday (3) gives 1-3 = -2. One starting Sunday gives 1, corrected to -6.
                // One starting Monday gives 0.
                int dayOfWeek = (int)DayOfWeek.Monday - (int)startOfMonth.DayOfWeek;
                if (dayOfWeek > 0)
                    dayOfWeek -= 7;
                int iCount = 0;
                double percentEnd = 0;
                double stopQuantity = 0;
                // Reused across days; a new brush is created only for days with more than one
                // event.
                LinearGradientBrush brush = new LinearGradientBrush();
                GradientStop stop = new GradientStop();

                DateTime startDate = startOfMonth.AddDays(dayOfWeek);
                List<EventsCalDay> Lundi = new List<EventsCalDay>();
                List<EventsCalDay> Mardi = new List<EventsCalDay>();
                List<EventsCalDay> Mercredi = new List<EventsCalDay>();
                List<EventsCalDay> Jeudi = new List<EventsCalDay>();
                List<EventsCalDay> Vendredi = new List<EventsCalDay>();
                List<EventsCalDay> Samedi = new List<EventsCalDay>();
                List<EventsCalDay> Dimanche = new List<EventsCalDay>();

                // 42 cells are six weeks: the offset is at most 6 and a month at most 31 days, so
                // 37 cells always suffice, and each weekday list gets exactly 6 entries.
                for (int i = 0; i <= 41; i++)
                {
                    // Matching on the yyyyMMdd string compares calendar days and ignores the time
                    // of day.
                    iCount = (from jour in ListeEvents
                              where jour.Date.ToString("yyyyMMdd") == startDate.AddDays(i).ToString("yyyyMMdd")
                              select jour).Count();
                    percentEnd = 0;
                    Brush dayBrush = Brushes.White;
                    string events = null;
                    if (iCount > 1)
                    {
                        brush = new LinearGradientBrush();
                        brush.StartPoint = new Point(0, 0);
                        brush.EndPoint = new Point(1, 0);
                        // Each event gets an equal share of the width: with 3 events the stops sit
                        // at 1/3, 2/3 and 1.
                        stopQuantity = (double)1 / iCount;
                    }
                    foreach (EventsCalEvent jour in (from jour in ListeEvents
                                                     where jour.Date.ToString("yyyyMMdd") == startDate.AddDays(i).ToString("yyyyMMdd")
                                                     select jour).OrderBy(jour => jour.Date))
                    {
                        // With a single event this solid brush is the final one; with several it
                        // is replaced by the gradient below.
                        dayBrush = new SolidColorBrush(jour.Background);
                        if (iCount > 1)
                        {
                            percentEnd += stopQuantity;
                            stop = new GradientStop(jour.Background, percentEnd);
                            brush.GradientStops.Add(stop);
                        }
                        // The string starts as null, and concatenation treats it as empty, so the
                        // first event gives "09:30 description\n".
                        events += jour.Date.ToString("HH:mm") + " " + jour.Description + "\n";
                    }
                    if (iCount > 1)
                    {
                        dayBrush = brush;
                    }
                    EventsCalDay day = new EventsCalDay();
                    day.DayDate = startDate.AddDays(i);
                    day.Foreground = Brushes.Black;
                    // Days from the previous or next month are drawn in light grey.
                    if (startDate.AddDays(i).Month != this.SelectedDate.Month)
                    {
                        day.Foreground = Brushes.LightGray;
                    }
                    day.FontWeight = FontWeights.Normal;
                    // Today's date is shown extra bold.
                    if (startDate.AddDays(i).ToString("yyyyMMdd") == DateTime.Now.ToString("yyyyMMdd"))
                    {
                        day.FontWeight = FontWeights.ExtraBold;
                    }
                    day.Background = dayBrush;

                    // Drops the trailing newline; a day without events keeps a null Events.
                    if (events != null)
                        events = events.TrimEnd('\n');

                    day.Events = events;
                    switch (startDate.AddDays(i).DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            Lundi.Add(day);
                            break;
                        case DayOfWeek.Tuesday:
                            Mardi.Add(day);
                            break;
                        case DayOfWeek.Wednesday:
                            Mercredi.Add(day);
                            break;
                        case DayOfWeek.Thursday:
                            Jeudi.Add(day);
                            break;
                        case DayOfWeek.Friday:
                            Vendredi.Add(day);
                            break;
                        case DayOfWeek.Saturday:
                            Samedi.Add(day);
                            break;
                        case DayOfWeek.Sunday:
                            Dimanche.Add(day);
                            break;
                    }
                }
                // The locals share the property names, so `this.` is needed to assign through the
                // notifying setters.
                this.Lundi = Lundi;
                this.Mardi = Mardi;
                this.Mercredi = Mercredi;
                this.Jeudi = Jeudi;
                this.Vendredi = Vendredi;
                this.Samedi = Samedi;
                this.Dimanche = Dimanche;
            }
        }
    }
}
