using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Robotics.Enumerations;

namespace JalveLor.Robotics.MowerInterface.TimeTable
{
    using JalveLor.Robotics.Models.Snapshot.Timer;
    using Snapshot;

    /// <summary>
    /// Translates the mower's raw time table (14 slots, each a start and a stop with minutes after
    /// midnight, a day mask and a mode) to calendar tasks and back. A slot whose day mask is 0 is unused.
    /// The mask has Monday in bit 0 through Sunday in bit 6; a mode other than 0 means the task is enabled.
    /// </summary>
    public static class TimeTableTranslator
    {
        private const int SlotCount = 14;

        public static List<CalendarTask> TranslateTimeTableToCalenderTasks(IDictionary<string, ResponseValue> response)
        {
            return TranslateTimeTableToCalenderTasks(SnapshotPropertyApplicator.Applicator<TimeTable>(response, Generation.G3));
        }

        public static List<CalendarTask> TranslateTimeTableToCalenderTasks(TimeTable timeTable)
        {
            var calendarTasks = new List<CalendarTask>();
            if (timeTable == null) return calendarTasks;

            for (var slot = 0; slot < SlotCount; slot++)
            {
                var days = GetSlotValue(timeTable, "Starttimerdays", slot);
                if (days == 0) continue;

                calendarTasks.Add(new CalendarTask
                {
                    Start = new CalendarTaskTime(GetSlotValue(timeTable, "Starttimerminutes", slot)),
                    End = new CalendarTaskTime(GetSlotValue(timeTable, "Stoptimerminutes", slot)),
                    Enabled = GetSlotValue(timeTable, "Starttimermodes", slot) != 0,
                    EnabledWeekDays = Enum.GetValues<DayOfWeek>().Where(day => (days & DayBit(day)) != 0).OrderBy(DayBit).ToList()
                });
            }

            return calendarTasks;
        }

        /// <summary>
        /// Tasks beyond the 14 slots are left out.
        /// </summary>
        public static TimeTable TranslateCalenderTasksToTimeTable(List<CalendarTask> calendarTasks)
        {
            var timeTable = new TimeTable();
            var slot = 0;
            foreach (var task in (calendarTasks ?? new List<CalendarTask>()).Take(SlotCount))
            {
                var days = task.EnabledWeekDays.Aggregate(0, (mask, day) => mask | DayBit(day));
                var mode = task.Enabled ? 1 : 0;
                SetSlotValue(timeTable, "Starttimerminutes", slot, task.Start?.GetTotalMinutes() ?? 0);
                SetSlotValue(timeTable, "Starttimerdays", slot, days);
                SetSlotValue(timeTable, "Starttimermodes", slot, mode);
                SetSlotValue(timeTable, "Stoptimerminutes", slot, task.End?.GetTotalMinutes() ?? 0);
                SetSlotValue(timeTable, "Stoptimerdays", slot, days);
                SetSlotValue(timeTable, "Stoptimermodes", slot, mode);
                slot++;
            }

            return timeTable;
        }

        private static int DayBit(DayOfWeek day) => 1 << (((int)day + 6) % 7);

        private static int GetSlotValue(TimeTable timeTable, string name, int slot)
        {
            return (int)typeof(TimeTable).GetProperty(name + slot).GetValue(timeTable);
        }

        private static void SetSlotValue(TimeTable timeTable, string name, int slot, int value)
        {
            typeof(TimeTable).GetProperty(name + slot).SetValue(timeTable, value);
        }
    }
}
