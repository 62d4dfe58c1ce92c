/*
 * Models a mower timer in two forms: a flat TimeTable of numbered start and stop slots, and a list
 * of CalendarTask entries built from CalendarTaskTime values. Timer links the two. If no task list
 * has been assigned, CalendarTasks is produced from the TimeTable by TimeTableTranslator, so a
 * timer loaded with only a TimeTable still yields tasks. CalendarTaskTime keeps an hour, minute
 * and second value capped at the top of their ranges, and converts to totals and an "HH:mm" text
 * with a special case for midnight at the end of the day.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.MowerInterface.TimeTable;

namespace JalveLor.Robotics.Models.Snapshot.Timer
{
    /// <summary>
    /// Three of the four fields carry a G3 key matching their JSON name. Enabled has only a JSON
    /// key and is an int, not a bool.
    /// </summary>
    public class Autotimer
    {
        [JsonProperty("decreasetime")]
        [G3ResponseValueKey("decreasetime", false)]
        public int DecreaseTime { get; set; }

        [JsonProperty("increasetime")]
        [G3ResponseValueKey("increasetime", false)]
        public int IncreaseTime { get; set; }

        [JsonProperty("enabled")]
        public int Enabled { get; set; }

        [JsonProperty("predefinedtimer")]
        [G3ResponseValueKey("predefinedtimer", false)]
        public int PredefinedTimer { get; set; }
    }

    /// <summary>
    /// Start and End may be null because nothing sets them by default. EnabledWeekDays starts as an
    /// empty list, so it is never null unless a caller assigns null.
    /// </summary>
    public class CalendarTask
    {
        public CalendarTaskTime Start { get; set; }
        public CalendarTaskTime End { get; set; }
        public bool Enabled { get; set; }
        public List<DayOfWeek> EnabledWeekDays { get; set; } = new List<DayOfWeek>();
    }

    /// <summary>
    /// Setters cap values from above only: Hour at 24, Minutes and Seconds at 60. Negative values
    /// pass through unchanged.
    /// </summary>
    public class CalendarTaskTime
    {
        private int _minutes;
        private int _hour;
        private int _seconds;

        /// <summary>
        /// Newtonsoft uses this constructor and matches the JSON "hour" and "minutes" to the
        /// parameters. Seconds is not a parameter and stays 0 unless it is set afterward.
        /// </summary>
        [JsonConstructor]
        public CalendarTaskTime(byte hour = 0, byte minutes = 0)
        {
            Hour = hour;
            Minutes = minutes;
        }

        /// <summary>
        /// The total minutes are split by TimeSpan. For example, 90 gives Hour 1 and Minutes 30,
        /// and 1440 gives Days 1 with Hours 0, which becomes Hour 24 and Minutes 0. For 1450 the
        /// result is Hour 24 and Minutes 10. A negative input such as -30 gives Minutes -30, and
        /// the byte cast turns that into 226, which the setter caps at 60.
        /// </summary>
        public CalendarTaskTime(int minutes)
        {
            var timeSpan = TimeSpan.FromMinutes(minutes);

            Hour = (byte)timeSpan.Hours;
            Minutes = (byte)timeSpan.Minutes;

            // Any input of a whole day or more keeps the leftover minutes but forces the hour to
            // 24, so values past midnight are not wrapped to the next day.
            if (timeSpan.Days >= 1)
            {
                Hour = 24;
            }
        }

        public int Hour
        {
            get => _hour;
            set
            {
                // 25 becomes 24, while 24 itself is kept, so end-of-day times can be represented.
                if (value > 24)
                {
                    _hour = 24;
                    return;
                }

                _hour = value;
            }
        }

        public int Minutes
        {
            get => _minutes;
            set
            {
                // The cap is 60 rather than 59, so 60 is a value that can be stored.
                if (value > 60)
                {
                    _minutes = 60;
                    return;
                }

                _minutes = value;
            }
        }

        public int Seconds
        {
            get => _seconds;
            set
            {
                if (value > 60)
                {
                    _seconds = 60;
                    return;
                }

                _seconds = value;
            }
        }

        
        /// <summary>
        /// Seconds are ignored. For example, 24:00 gives 1440 and 13:05 gives 785.
        /// </summary>
        public int GetTotalMinutes() => (Hour * 60) + Minutes;

        /// <summary>
        /// For example, 1:30:15 gives 3600 + 1800 + 15 = 5415.
        /// </summary>
        public int GetTotalSeconds() => (Hour * 3600) + (Minutes * 60) + Seconds;

        public override string ToString()
        {
            // This special case is needed because 1440 minutes as DateTime ticks lands on the next
            // day at 00:00, which would format as "00:00".
            if (Hour == 24 && Minutes == 0)
            {
                return "24:00";
            }

            // The total minutes are formatted as a time of day, so 13:05 prints "13:05" and Hour
            // 24 with Minutes 10 prints "00:10". A negative total makes the DateTime constructor
            // throw ArgumentOutOfRangeException.
            var dateTime = new DateTime(TimeSpan.FromMinutes(GetTotalMinutes()).Ticks);

            return dateTime.ToString("HH:mm");
        }
    }
    /// <summary>
    /// The TimeTable and the calendar tasks are two views of the schedule, and the getter below
    /// chooses between them.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// Stays null until the setter runs. While it is null, CalendarTasks is computed from
        /// TimeTable instead.
        /// </summary>
        private List<CalendarTask> _calendarTasks;

        [JsonProperty("autotimer")]
        public Autotimer Autotimer { get; set; }

        [JsonProperty("timeTable")]
        public TimeTable TimeTable { get; set; }

        [JsonProperty("calendarTasks")]
        public List<CalendarTask> CalendarTasks
        {
            // The translated list is not stored in _calendarTasks, so each read calls the
            // translator again. When this is serialized, "calendarTasks" is written from TimeTable
            // even if no tasks were ever assigned. Once a list is assigned, including by
            // deserialization, TimeTable is no longer consulted. Assigning null brings the
            // fallback back.
            get => _calendarTasks != null ?  _calendarTasks : TimeTableTranslator.TranslateTimeTableToCalenderTasks(TimeTable);
            set => this._calendarTasks = value;
        }
    }

    /// <summary>
    /// There are 14 start slots and 14 stop slots, numbered 0 to 13, and each has minutes, days and
    /// modes fields as ints. Their encoding is not interpreted in this class.
    /// </summary>
    public class TimeTable
    {
        [JsonProperty("starttimerminutes0")]
        public int Starttimerminutes0 { get; set; }

        [JsonProperty("starttimerdays0")]
        public int Starttimerdays0 { get; set; }

        [JsonProperty("starttimermodes0")]
        public int Starttimermodes0 { get; set; }

        [JsonProperty("starttimerminutes1")]
        public int Starttimerminutes1 { get; set; }

        [JsonProperty("starttimerdays1")]
        public int Starttimerdays1 { get; set; }

        [JsonProperty("starttimermodes1")]
        public int Starttimermodes1 { get; set; }

        [JsonProperty("starttimerminutes2")]
        public int Starttimerminutes2 { get; set; }

        [JsonProperty("starttimerdays2")]
        public int Starttimerdays2 { get; set; }

        [JsonProperty("starttimermodes2")]
        public int Starttimermodes2 { get; set; }

        [JsonProperty("starttimerminutes3")]
        public int Starttimerminutes3 { get; set; }

        [JsonProperty("starttimerdays3")]
        public int Starttimerdays3 { get; set; }

        [JsonProperty("starttimermodes3")]
        public int Starttimermodes3 { get; set; }

        [JsonProperty("starttimerminutes4")]
        public int Starttimerminutes4 { get; set; }

        [JsonProperty("starttimerdays4")]
        public int Starttimerdays4 { get; set; }

        [JsonProperty("starttimermodes4")]
        public int Starttimermodes4 { get; set; }

        [JsonProperty("starttimerminutes5")]
        public int Starttimerminutes5 { get; set; }

        [JsonProperty("starttimerdays5")]
        public int Starttimerdays5 { get; set; }

        [JsonProperty("starttimermodes5")]
        public int Starttimermodes5 { get; set; }

        [JsonProperty("starttimerminutes6")]
        public int Starttimerminutes6 { get; set; }

        [JsonProperty("starttimerdays6")]
        public int Starttimerdays6 { get; set; }

        [JsonProperty("starttimermodes6")]
        public int Starttimermodes6 { get; set; }

        [JsonProperty("starttimerminutes7")]
        public int Starttimerminutes7 { get; set; }

        [JsonProperty("starttimerdays7")]
        public int Starttimerdays7 { get; set; }

        [JsonProperty("starttimermodes7")]
        public int Starttimermodes7 { get; set; }

        [JsonProperty("starttimerminutes8")]
        public int Starttimerminutes8 { get; set; }

        [JsonProperty("starttimerdays8")]
        public int Starttimerdays8 { get; set; }

        [JsonProperty("starttimermodes8")]
        public int Starttimermodes8 { get; set; }

        [JsonProperty("starttimerminutes9")]
        public int Starttimerminutes9 { get; set; }

        [JsonProperty("starttimerdays9")]
        public int Starttimerdays9 { get; set; }

        [JsonProperty("starttimermodes9")]
        public int Starttimermodes9 { get; set; }

        [JsonProperty("starttimerminutes10")]
        public int Starttimerminutes10 { get; set; }

        [JsonProperty("starttimerdays10")]
        public int Starttimerdays10 { get; set; }

        [JsonProperty("starttimermodes10")]
        public int Starttimermodes10 { get; set; }

        [JsonProperty("starttimerminutes11")]
        public int Starttimerminutes11 { get; set; }

        [JsonProperty("starttimerdays11")]
        public int Starttimerdays11 { get; set; }

        [JsonProperty("starttimermodes11")]
        public int Starttimermodes11 { get; set; }

        [JsonProperty("starttimerminutes12")]
        public int Starttimerminutes12 { get; set; }

        [JsonProperty("starttimerdays12")]
        public int Starttimerdays12 { get; set; }

        [JsonProperty("starttimermodes12")]
        public int Starttimermodes12 { get; set; }

        [JsonProperty("starttimerminutes13")]
        public int Starttimerminutes13 { get; set; }

        [JsonProperty("starttimerdays13")]
        public int Starttimerdays13 { get; set; }

        [JsonProperty("starttimermodes13")]
        public int Starttimermodes13 { get; set; }

        /// <summary>
        /// The stop slots follow the same numbering as the start slots, so slot n here corresponds
        /// by index to start slot n.
        /// </summary>
        [JsonProperty("stoptimerminutes0")]
        public int Stoptimerminutes0 { get; set; }

        [JsonProperty("stoptimerdays0")]
        public int Stoptimerdays0 { get; set; }

        [JsonProperty("stoptimermodes0")]
        public int Stoptimermodes0 { get; set; }

        [JsonProperty("stoptimerminutes1")]
        public int Stoptimerminutes1 { get; set; }

        [JsonProperty("stoptimerdays1")]
        public int Stoptimerdays1 { get; set; }

        [JsonProperty("stoptimermodes1")]
        public int Stoptimermodes1 { get; set; }

        [JsonProperty("stoptimerminutes2")]
        public int Stoptimerminutes2 { get; set; }

        [JsonProperty("stoptimerdays2")]
        public int Stoptimerdays2 { get; set; }

        [JsonProperty("stoptimermodes2")]
        public int Stoptimermodes2 { get; set; }

        [JsonProperty("stoptimerminutes3")]
        public int Stoptimerminutes3 { get; set; }

        [JsonProperty("stoptimerdays3")]
        public int Stoptimerdays3 { get; set; }

        [JsonProperty("stoptimermodes3")]
        public int Stoptimermodes3 { get; set; }

        [JsonProperty("stoptimerminutes4")]
        public int Stoptimerminutes4 { get; set; }

        [JsonProperty("stoptimerdays4")]
        public int Stoptimerdays4 { get; set; }

        [JsonProperty("stoptimermodes4")]
        public int Stoptimermodes4 { get; set; }

        [JsonProperty("stoptimerminutes5")]
        public int Stoptimerminutes5 { get; set; }

        [JsonProperty("stoptimerdays5")]
        public int Stoptimerdays5 { get; set; }

        [JsonProperty("stoptimermodes5")]
        public int Stoptimermodes5 { get; set; }

        [JsonProperty("stoptimerminutes6")]
        public int Stoptimerminutes6 { get; set; }

        [JsonProperty("stoptimerdays6")]
        public int Stoptimerdays6 { get; set; }

        [JsonProperty("stoptimermodes6")]
        public int Stoptimermodes6 { get; set; }

        [JsonProperty("stoptimerminutes7")]
        public int Stoptimerminutes7 { get; set; }

        [JsonProperty("stoptimerdays7")]
        public int Stoptimerdays7 { get; set; }

        [JsonProperty("stoptimermodes7")]
        public int Stoptimermodes7 { get; set; }

        [JsonProperty("stoptimerminutes8")]
        public int Stoptimerminutes8 { get; set; }

        [JsonProperty("stoptimerdays8")]
        public int Stoptimerdays8 { get; set; }

        [JsonProperty("stoptimermodes8")]
        public int Stoptimermodes8 { get; set; }

        [JsonProperty("stoptimerminutes9")]
        public int Stoptimerminutes9 { get; set; }

        [JsonProperty("stoptimerdays9")]
        public int Stoptimerdays9 { get; set; }

        [JsonProperty("stoptimermodes9")]
        public int Stoptimermodes9 { get; set; }

        [JsonProperty("stoptimerminutes10")]
        public int Stoptimerminutes10 { get; set; }

        [JsonProperty("stoptimerdays10")]
        public int Stoptimerdays10 { get; set; }

        [JsonProperty("stoptimermodes10")]
        public int Stoptimermodes10 { get; set; }

        [JsonProperty("stoptimerminutes11")]
        public int Stoptimerminutes11 { get; set; }

        [JsonProperty("stoptimerdays11")]
        public int Stoptimerdays11 { get; set; }

        [JsonProperty("stoptimermodes11")]
        public int Stoptimermodes11 { get; set; }

        [JsonProperty("stoptimerminutes12")]
        public int Stoptimerminutes12 { get; set; }

        [JsonProperty("stoptimerdays12")]
        public int Stoptimerdays12 { get; set; }

        [JsonProperty("stoptimermodes12")]
        public int Stoptimermodes12 { get; set; }

        [JsonProperty("stoptimerminutes13")]
        public int Stoptimerminutes13 { get; set; }

        [JsonProperty("stoptimerdays13")]
        public int Stoptimerdays13 { get; set; }

        [JsonProperty("stoptimermodes13")]
        public int Stoptimermodes13 { get; set; }
    }
}
