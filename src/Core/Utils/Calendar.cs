/*
 * Holds a month calendar's settings and events and reads and writes them as XML. Events are keyed
 * by DateEvaluator patterns; Find tries an exact key first and then the most specific matching
 * pattern. Changes made through the indexer and property setters register undo steps and
 * invalidate the owning Document, if there is one, while Parse sets fields directly. Months are
 * zero-based throughout. Locale holds month and weekday names plus the first weekday, and
 * LocaleList keeps several of them in one XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Fenrinix.Core.Evaluators;

namespace Fenrinix.Core.Utils
{
    public class Calendar: Item
    {
        /// <summary>
        /// Built by the default constructor when the type is first used, so its year and month
        /// reflect that moment.
        /// </summary>
        public static readonly Calendar Generic;
        
        /// <summary>
        /// Keyed by date pattern. Each stored event's Calendar points back to this calendar, and
        /// the indexer, Parse and the copy constructor keep that link in step.
        /// </summary>
        public readonly Dictionary<DateEvaluator, CalendarEvent> Events;
        
        protected Document document;
        
        protected Locale locale;
        protected CalendarStyle style;
        protected Template template;
        
        /// <summary>
        /// Zero-based: 0 is the first month, as the month+ 1 in GetMonthData shows.
        /// </summary>
        protected int month;
        protected int year;
        
        /// <summary>
        /// Adds month offsets, wraps the result into 0..11 and reports the carried years: 10+ 3
        /// gives 1 with years 1, and 0+ (-14) gives 10 with years -2. The loops step one year at a
        /// time.
        /// </summary>
        public static int Concat(int a, int b, out int years)
        {
            int ret= a+ b;
            
            years= 0;
            
            for(; ret> 11; ret-= 12)
                years++;
            
            for(; ret< 0; ret+= 12)
                years--;
            
            return ret;
        }
        
        /// <summary>
        /// The same arithmetic, for CalendarMonth values cast to int.
        /// </summary>
        public static CalendarMonth Concat(CalendarMonth a, CalendarMonth b, out int years)
        {
            return (CalendarMonth) Concat((int) a, (int) b, out years);
        }

        /// <summary>
        /// month is zero-based. dayCount is the month's length, and dayOffset is 1 minus the column
        /// of the month's first day in weekDays. With a Monday-first row and a month starting on
        /// Wednesday (column 2), dayOffset is -1, so a column index plus dayOffset puts day 1 in
        /// column 2. An invalid year or month is logged as fatal and leaves both outputs 0; a
        /// weekday missing from weekDays leaves dayOffset at 0.
        /// </summary>
        public static void GetMonthData(int year, int month, DayOfWeek[] weekDays, out int dayOffset, out int dayCount)
        {
            DayOfWeek weekDay= DayOfWeek.Monday;
            
            dayOffset= 0;
            dayCount= 0;
            
            // Get month and weekday data
            try
            {
                dayCount= DateTime.DaysInMonth(year, month+ 1);
                weekDay= (new DateTime(year, month+ 1, 1)).DayOfWeek;
            }
            catch(Exception err)
            {
                Log.Fatal(err);
            }
            
            // Find the first day offset
            for(int a= 0; a< weekDays.Length; a++)
                if(weekDays[a]== weekDay)
                {
                    dayOffset= -a+ 1;
                    break;
                }
        }
        
        /// <summary>
        /// Numbers Monday 1 through Saturday 6 as DayOfWeek does, but moves Sunday from 0 to 7.
        /// </summary>
        public static int GetWeekDay(DayOfWeek weekDay)
        {
            if(weekDay== DayOfWeek.Sunday)
                return 7;
            
            return (int) weekDay;
        }
        
        /// <summary>
        /// Seven days starting at weekDay and wrapping from Saturday to Sunday: Sunday gives
        /// Sunday..Saturday, and Monday gives Monday..Sunday.
        /// </summary>
        public static DayOfWeek[] GetWeekDays(DayOfWeek weekDay)
        {
            DayOfWeek[] weekDays= new DayOfWeek[7];
            
            for(int a= 0; a< weekDays.Length; a++)
            {
                weekDays[a]= weekDay;

                switch(weekDay)
                {
                    case DayOfWeek.Monday: weekDay= DayOfWeek.Tuesday; break;
                    case DayOfWeek.Tuesday: weekDay= DayOfWeek.Wednesday; break;
                    case DayOfWeek.Wednesday: weekDay= DayOfWeek.Thursday; break;
                    case DayOfWeek.Thursday: weekDay= DayOfWeek.Friday; break;
                    case DayOfWeek.Friday: weekDay= DayOfWeek.Saturday; break;
                    case DayOfWeek.Saturday: weekDay= DayOfWeek.Sunday; break;
                    case DayOfWeek.Sunday: weekDay= DayOfWeek.Monday; break;
                }
            }
            
            return weekDays;
        }
        
        /// <summary>
        /// Expects the reader on a calendar element and returns null otherwise. Missing or
        /// unreadable year and month attributes keep the default constructor's values. Child
        /// elements may come in any order, any unknown element goes to CalendarStyle.Parse, and a
        /// later template, locale or style that parses replaces an earlier one. Fields are set
        /// directly, so nothing is registered for undo and nothing is invalidated.
        /// </summary>
        public static Calendar Parse(XmlReader reader)
        {
            if(reader.NodeType== XmlNodeType.Element
                && reader.Name.Equals("calendar"))
            {
                Calendar calendar= new Calendar();
                
                try
                {
                    calendar.year= Int32.Parse(reader.GetAttribute("year"));
                }
                catch(Exception) {}
                
                try
                {
                    calendar.month= Int32.Parse(reader.GetAttribute("month"));
                }
                catch(Exception) {}

                if(!reader.IsEmptyElement)
                    while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement
                        && reader.Name.Equals("calendar")))
                    {
                        if(reader.NodeType== XmlNodeType.Element)
                        {
                            switch(reader.Name)
                            {
                                case "template":

                                    Template template= Template.Parse(reader);
                                    
                                    if(template!= null)
                                        calendar.template= template;
                                    
                                    break;
                                    
                                case "locale":

                                    Locale locale= Locale.Parse(reader);

                                    if(locale!= null)
                                        calendar.locale= locale;

                                    break;
                                    
                                case "events":
                                
                                    // Is containing any events?
                                    if(!reader.IsEmptyElement)                                    
                                        // Read all events until the events end-tag is met
                                        while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement
                                            && reader.Name.Equals("events")))
                                        {
                                            // Event start
                                            if(reader.NodeType== XmlNodeType.Element
                                                && reader.Name.Equals("event"))
                                            {
                                                // The id attribute holds the pattern that ToXml
                                                // writes with the key's ToString. Among the event's
                                                // child elements, the last one that
                                                // CalendarEvent.Parse accepts wins, and the pair is
                                                // stored only when both the pattern and the event
                                                // were read.
                                                DateEvaluator key= DateEvaluator.Parse(reader.GetAttribute("id"));
                                                CalendarEvent value= null;
                                                
                                                if(!reader.IsEmptyElement)                                    
                                                    while(reader.Read() && !(reader.NodeType== 
                                                        XmlNodeType.EndElement && reader.Name.Equals("event")))
                                                    {
                                                        CalendarEvent ev= CalendarEvent.Parse(reader);
                                                        
                                                        if(ev!= null)
                                                            value= ev;
                                                    }
                                                
                                                if(key!= null && value!= null)
                                                {
                                                    calendar.Events[key]= value;
                                                    value.Calendar= calendar;
                                                }
                                            }
                                        }

                                    break;
                                    
                                default:
                                
                                    CalendarStyle style= CalendarStyle.Parse(reader);
                                    
                                    if(style!= null)
                                        calendar.style= style;

                                    break;
                            }
                        }
                    }

                return calendar;
            }

            return null;
        }
        
        static Calendar()
        {
            Generic= new Calendar();
        }

        /// <summary>
        /// Starts at the current month, except in November or December (Month above 10), when it
        /// starts at month 0 of the following year.
        /// </summary>
        public Calendar()
        {
            document= null;
            
            locale= Locale.Invariant;
            style= null;
            template= null;
            
            year= DateTime.Now.Year;
            month= DateTime.Now.Month- 1;
    
            Events= new Dictionary<DateEvaluator, CalendarEvent>();

            if(DateTime.Now.Month> 10)
            {
                year++;
                month= 0;
            }
        }
        
        /// <summary>
        /// Shares the template's locale, style and template objects and its event keys, while each
        /// event goes through CalendarEvent's copy constructor and is pointed at the new calendar.
        /// The copy has no document, so its UndoManager is null and Invalidate does nothing until a
        /// Document is set.
        /// </summary>
        public Calendar(Calendar template)
        {
            document= null;
            
            locale= template.locale;
            style= template.style;
            this.template= template.template;
            
            year= template.year;
            month= template.month;
                        
            Events= new Dictionary<DateEvaluator, CalendarEvent>();
            
            foreach(KeyValuePair<DateEvaluator, CalendarEvent> pair in template.Events)
            {
                CalendarEvent copy= new CalendarEvent(pair.Value);
                Events[pair.Key]= copy;
                copy.Calendar= this;
            }
        }
        
        public CalendarEvent Find(int year, int month, int day)
        {
            return Find(new DateEvaluator(year, month, day));
        }
        
        /// <summary>
        /// An exact key wins outright. Otherwise each key whose Evaluate accepts the date competes
        /// by Specificity, and the highest is kept; on a tie the first one met stays, and
        /// Dictionary enumeration order decides which comes first. Returns null when nothing
        /// matches.
        /// </summary>
        public CalendarEvent Find(DateEvaluator key)
        {
            CalendarEvent res= this[key];
            
            int weight= 0;
            
            if(res== null)
                foreach(KeyValuePair<DateEvaluator, CalendarEvent> pair in Events)
                    if(pair.Key.Evaluate(key.Year, key.Month, key.Day))
                    {
                        int specificity= pair.Key.Specificity;
                        
                        if(res== null || specificity> weight)
                        {
                            res= pair.Value;
                            weight= specificity;
                        }
                    }
            
            return res;
        }
        
        /// <summary>
        /// Collects every key for which pattern.Evaluate returns true, then removes them in a
        /// second pass, because changing Events while enumerating it would throw. Removal goes
        /// through the indexer, so each key gets its own undo entry and detaches its event, all
        /// inside one BeginUpdate/EndUpdate bracket.
        /// </summary>
        public void Remove(DateEvaluator pattern)
        {
            List<DateEvaluator> removals= null;
            
            foreach(KeyValuePair<DateEvaluator, CalendarEvent> pair in Events)
                // The test checks whether the given date match (is part of)
                // the key of the event.
                if(pattern.Evaluate(pair.Key))
                {
                    if(removals== null)
                        removals= new List<DateEvaluator>();
                    
                    removals.Add(pair.Key);                    
                }
            
            if(removals!= null)
            {
                BeginUpdate();

                foreach(DateEvaluator removal in removals)
                    this[removal]= null;
                        
                EndUpdate();
            }
        }

        /// <summary>
        /// Wraps the date in a DateEvaluator and does an exact key lookup or store; unlike Find,
        /// patterns are not matched here.
        /// </summary>
        public CalendarEvent this[DateTime key]
        {
            get
            {
                return this[new DateEvaluator(key)];
            }
            set
            {
                this[new DateEvaluator(key)]= value;
            }
        }

        public CalendarEvent this[DateEvaluator key]
        {
            get
            { 
                CalendarEvent value;
                
                // A missing key gives null rather than throwing.
                if(!Events.TryGetValue(key, out value))
                    return null;
                
                return value;
            }
            set
            {
                // Setting null removes the key. A change registers an undo step naming SetIndex
                // with the key and the old event, detaches the old event, attaches the new one and
                // invalidates, all bracketed as one update. An equal value does nothing, and a
                // null key only logs an error.
                if(key!= null)
                {
                    CalendarEvent old= this[key];

                    if(!Object.Equals(old, value))
                    {
                        BeginUpdate();

                        RegisterUndo(this, "SetIndex", key, old);

                        if(old!= null)
                            old.Calendar= null;
                        
                        if(value!= null)
                        {
                            Events[key]= value;
                            value.Calendar= this;
                        }
                        else
                            Events.Remove(key);

                        Invalidate();

                        EndUpdate();
                    }
                }
                else
                    Log.Error("Null event");
            }
        }
        
        public override Document Document
        {
            get
            {
                return document;
            }
            set
            {
                document= value;
            }
        }
        
        /// <summary>
        /// Null without a document, so a detached calendar has no undo manager.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                if(document== null)
                    return null;
                
                return document.UndoManager;
            }
        }

        /// <summary>
        /// Unlike Style and Template, this setter refuses null, which keeps the unconditional
        /// locale.ToXml in ToXml working. Each of these setters does nothing when the value is
        /// equal; otherwise it registers the old value for undo under the setter's name and then
        /// invalidates.
        /// </summary>
        public Locale Localized
        {
            get
            {
                return locale;
            }
            set
            {
                if(value== null)
                    throw new ArgumentException();

                if(!Object.Equals(locale, value))
                {
                    RegisterUndo("set_Localized", false, locale);
    
                    locale= value;
                    
                    Invalidate();
                }
            }
        }

        public CalendarStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                if(!Object.Equals(style, value))
                {
                    RegisterUndo("set_Style", false, style);

                    style= value;

                    Invalidate();
                }
            }
        }
        
        public Template Template
        {
            get
            {
                return template;
            }
            set
            {
                if(!Object.Equals(template, value))
                {
                    RegisterUndo("set_Template", false, template);

                    template= value;
                    
                    Invalidate();
                }
            }
        }
        
        public int Year
        {
            get
            {
                return year;
            }
            set
            {
                if(year!= value)
                {
                    RegisterUndo("set_Year", false, year);

                    year= value;
                    
                    Invalidate();
                }
            }
        }
        
        /// <summary>
        /// Stored as given, with no range check; the rest of the class treats it as zero-based.
        /// </summary>
        public int Month
        {
            get
            {
                return month;
            }
            set
            {
                if(month!= value)
                {
                    RegisterUndo("set_Month", false, month);
                    
                    month= value;

                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Forwarded to the document when there is one. Each call must be paired with EndUpdate, as
        /// Remove and the indexer do.
        /// </summary>
        public void BeginUpdate()
        {
            if(Document!= null)
                Document.BeginUpdate();
        }
        
        public void EndUpdate()
        {
            if(Document!= null)
                Document.EndUpdate();
        }
        
        /// <summary>
        /// Marks only the calendar part of the owning document as dirty.
        /// </summary>
        public override void Invalidate()
        {
            if(document!= null)
                document.Invalidate(Document.DirtyFlags.Calendar);
        }

        /// <summary>
        /// A method form of the indexer setter; the setter passes its name to RegisterUndo.
        /// </summary>
        public void SetIndex(DateEvaluator key, CalendarEvent value)
        {
            this[key]= value;
        }

        /// <summary>
        /// Writes year and month as numbers, then the locale, which is never null, then the
        /// optional style and template, and an events element only when there are events, each
        /// event carrying its pattern as id. Parse reads this back in any child order.
        /// </summary>
        public override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("calendar");

            // Attributes

            writer.WriteAttributeString("year", year.ToString());
            writer.WriteAttributeString("month", month.ToString());

            // Contents

            locale.ToXml(writer);
            
            if(style!= null)
                style.ToXml(writer);

            if(template!= null)
                template.ToXml(writer);

            if(Events.Count> 0)
            {
                writer.WriteStartElement("events");

                foreach(KeyValuePair<DateEvaluator, CalendarEvent> pair in Events)
                {
                    writer.WriteStartElement("event");
                    
                    writer.WriteAttributeString("id", pair.Key.ToString());

                    pair.Value.ToXml(writer);
                    
                    writer.WriteEndElement();
                }
                
                writer.WriteEndElement();
            }
            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Month and weekday names plus the day a week starts on. Weekdays is indexed by DayOfWeek
        /// value, so Sunday is at 0.
        /// </summary>
        public class Locale
        {
            public static readonly Locale Invariant;
            
            public readonly string Code;
            
            public readonly string[] Months;
            public readonly DayOfWeek Weekday;
            public readonly string[] Weekdays;
            
            /// <summary>
            /// Enum.GetNames lists names in value order, so Invariant's weekday names run from
            /// Sunday to Saturday, matching DayOfWeek. The constructor throws unless CalendarMonth
            /// yields exactly twelve names.
            /// </summary>
            static Locale()
            {
                Invariant= new Locale(null, 
                    Enum.GetNames(typeof(CalendarMonth)), Enum.GetNames(typeof(DayOfWeek)),
                    System.DayOfWeek.Sunday);
            }

            /// <summary>
            /// Expects a locale element. weekday is the DayOfWeek number of the first day of the
            /// week and defaults to Sunday. Month and weekday children carry a zero-based id and a
            /// trimmed name as text, and the last text node wins. A bad id or a failing child is
            /// swallowed, and reading goes on. The result is null when any of the twelve months has
            /// no name; weekday names are not checked.
            /// </summary>
            public static Locale Parse(XmlReader reader)
            {
                if(reader.NodeType== XmlNodeType.Element
                    && reader.Name.Equals("locale"))
                {
                    string id= reader.GetAttribute("id");
                    
                    DayOfWeek weekDay= DayOfWeek.Sunday;
                    string[] weekdays= new string[7];
                    string[] months= new string[12];
                                        
                    try
                    {
                        weekDay= (DayOfWeek) Int32.Parse(reader.GetAttribute("weekday"));
                    }
                    catch(Exception) {}

                    if(!reader.IsEmptyElement)
                        while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement
                            && reader.Name.Equals("locale")))
                            try
                            {
                                if(reader.NodeType== XmlNodeType.Element)
                                {
                                    switch(reader.Name)
                                    {
                                        case "month":
                                            
                                            int monthId= Int32.Parse(reader.GetAttribute("id"));

                                            if(!reader.IsEmptyElement)
                                                 while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement &&
                                                    reader.Name.Equals("month")))
                                                {
                                                    if(reader.NodeType== XmlNodeType.Text)
                                                        months[monthId]= reader.Value.Trim();
                                                }
                                            
                                            break;
                                            
                                        case "weekday":
                                            
                                            int weekdayId= Int32.Parse(reader.GetAttribute("id"));

                                            if(!reader.IsEmptyElement)
                                                while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement &&
                                                    reader.Name.Equals("weekday")))
                                                {
                                                    if(reader.NodeType== XmlNodeType.Text)
                                                        weekdays[weekdayId]= reader.Value.Trim();
                                                }
                                            
                                            break;
                                    }
                                }
                            }
                            catch(Exception) {}
                    
                    foreach(string value in months)
                        if(value== null)
                            return null;
                        
                    return new Locale(id, months, weekdays, weekDay);
                }

                return null;
            }
            
            /// <summary>
            /// Throws ArgumentException unless there are exactly 12 month names and 7 weekday
            /// names; the arrays are stored as given.
            /// </summary>
            public Locale(string code, string[] months, string[] weekdays,
                DayOfWeek weekday)
            {
                if(months== null || months.Length!= 12
                    || weekdays== null || weekdays.Length!= 7)
                    throw new ArgumentException();

                Code= code;
                Weekdays= weekdays;
                Months= months;
                
                Weekday= weekday;
            }

            /// <summary>
            /// An out-of-range value gives null instead of throwing.
            /// </summary>
            public string this[CalendarMonth month]
            {
                get
                {
                    int offset= (int) month;
                    
                    if(offset< 0 || offset>= 12)
                        return null;

                    return Months[offset];
                }
            }
            
            public string this[DayOfWeek weekDay]
            {
                get
                {
                    int offset= (int) weekDay;
                    
                    if(offset< 0 || offset>= 7)
                        return null;

                    return Weekdays[offset];
                }
            }

            /// <summary>
            /// Writes id only when Code is set and the first weekday as a number, then one month
            /// and one weekday element per enum value with that value as id, which is the form
            /// Parse reads.
            /// </summary>
            public void ToXml(XmlWriter writer)
            {
                writer.WriteStartElement("locale");
                
                if(!String.IsNullOrEmpty(Code))
                    writer.WriteAttributeString("id", Code);
                    
                writer.WriteAttributeString("weekday", ((int) Weekday).ToString());

                foreach(CalendarMonth month in (CalendarMonth[]) Enum.GetValues(typeof(CalendarMonth)))
                {
                    writer.WriteStartElement("month");
                    writer.WriteAttributeString("id", ((int) month).ToString());
                    writer.WriteValue(this[month]);
                    writer.WriteEndElement();
                }

                foreach(DayOfWeek weekDay in (DayOfWeek[]) Enum.GetValues(typeof(DayOfWeek)))
                {
                    writer.WriteStartElement("weekday");
                    writer.WriteAttributeString("id", ((int) weekDay).ToString());
                    writer.WriteValue(this[weekDay]);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            /// <summary>
            /// Month names joined by commas, with no spaces.
            /// </summary>
            public override string ToString()
            {
                string ret= "";
                
                foreach(string month in Months)
                {
                    if(ret.Length> 0)
                        ret+= ",";
                    
                    ret+= month;
                }
                
                return ret;
            }
        }
        
        /// <summary>
        /// Several locales stored together in one XML file; location remembers where FromFile read
        /// them, so ToFile can write them back.
        /// </summary>
        public class LocaleList: List<Locale>
        {
            protected string location;
            
            /// <summary>
            /// Null when Resource.FromFile returns null; location is set only on success.
            /// </summary>
            public static LocaleList FromFile(string location)
            {
                LocaleList ret= (LocaleList) Resource.FromFile(Parse, location);
                
                if(ret!= null)
                    ret.location= location;
                
                return ret;
            }
            
            /// <summary>
            /// Reads until the closing locales tag, skipping nodes that are not locale elements and
            /// any locale that Locale.Parse rejects.
            /// </summary>
            public static LocaleList Parse(XmlReader reader)
            {
                if(reader.NodeType== XmlNodeType.Element
                    && reader.Name.Equals("locales"))
                {
                    LocaleList ret= new LocaleList();
                    
                    while(reader.Read() && !(reader.NodeType== XmlNodeType.EndElement
                        && reader.Name.Equals("locales")))
                    {
                        Locale locale= Locale.Parse(reader);
                        
                        // Does it contain a locale?
                        if(locale!= null)
                            ret.Add(locale);
                    }
                    
                    return ret;
                }

                return null;
            }

            public LocaleList(): base()
            {
                location= null;
            }
            
            public string Location
            {
                get
                {
                    return location;
                }
                set
                {
                    location= value;
                }
            }

            /// <summary>
            /// Writes a whole XML document, so the writer must be at its start; null entries are
            /// skipped.
            /// </summary>
            public void ToXml(XmlWriter writer)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("locales");            
                writer.WriteAttributeString("version", "1.0");
                
                foreach(Locale locale in this)
                    if(locale!= null)
                        locale.ToXml(writer);
                
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            
            /// <summary>
            /// Writes to the location set by FromFile or by the Location property.
            /// </summary>
            public void ToFile()
            {
                Resource.ToFile(ToXml, location);
            }
            
            public override string ToString()
            {
                return Resource.ToString(ToXml);
            }
        }
    }
}
