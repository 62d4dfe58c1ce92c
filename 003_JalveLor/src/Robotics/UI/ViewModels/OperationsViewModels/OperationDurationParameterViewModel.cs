/*
 * Edits a duration parameter as days, hours, minutes and seconds while its argument holds the
 * total number of seconds. Each component setter checks its range and rebuilds the whole TimeSpan
 * through Timespan. Timespan writes the seconds back to the argument and raises change
 * notifications for every derived property. A changed argument flows the other way through
 * OnRalretraArgumentChanged.
 */
using System;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public class OperationDurationParameterViewModel : OperationParameterViewModel
    {
        private TimeSpan _time;

        public OperationDurationParameterViewModel(CompiledAttributeCommand.Parameter parameterInfo) : base(parameterInfo)
        { }

        public string DescriptiveString
        {
            get
            {
                // 1 day, 2 h, 3 min and 4 s gives "1 days + 02:03:04"; under one day only
                // "02:03:04" is returned.
                var time = $"{Hours:00}:{Minutes:00}:{Seconds:00}";
                if (Days == 0)
                {
                    return time;
                }

                return $"{Days} days + {time}";
            }
        }

        public TimeSpan Timespan
        {
            get => _time;
            set
            {
                // Only a real change writes the argument, which keeps the round trip through
                // OnRalretraArgumentChanged from looping.
                if (_time != value)
                {
                    _time = value;
                    // Total seconds are written, so 1 day 02:03:04 becomes 93784.
                    UpdateRalretraArgument(_time.TotalSeconds);
                    OnPropertyChanged(nameof(Timespan));
                    OnPropertyChanged(nameof(DescriptiveString));
                    OnPropertyChanged(nameof(Days));
                    OnPropertyChanged(nameof(Hours));
                    OnPropertyChanged(nameof(Minutes));
                    OnPropertyChanged(nameof(Seconds));
                }
            }
        }

        public int Days
        {
            get => _time.Days;
            set
            {
                // A negative value is ignored silently and leaves the duration unchanged.
                if (value >= 0)
                {
                    Timespan = new TimeSpan(value, Hours, Minutes, Seconds);
                    OnPropertyChanged();
                }
            }
        }

        public int Hours
        {
            get => _time.Hours;
            set
            {
                // Hours are limited to 0–23 because whole days are held in Days; a value out of
                // range is ignored.
                if (value >= 0 && value <= 23)
                {
                    Timespan = new TimeSpan(Days, value, Minutes, Seconds);
                    OnPropertyChanged();
                }
            }
        }

        public int Minutes
        {
            get => _time.Minutes;
            set
            {
                // Minutes and seconds accept 0–59 only, and a value out of range is ignored.
                if (value >= 0 && value <= 59)
                {
                    Timespan = new TimeSpan(Days, Hours, value, Seconds);
                    OnPropertyChanged();
                }
            }
        }

        public int Seconds
        {
            get => _time.Seconds;
            set
            {
                if (value >= 0 && value <= 59)
                {
                    Timespan = new TimeSpan(Days, Hours, Minutes, value);
                    OnPropertyChanged();
                }
            }
        }
        
        protected override void OnRalretraArgumentChanged()
        {
            base.OnRalretraArgumentChanged();
            if (RalretraArgument == null)
            {
                return;
            }

            try
            {
                // The argument is read as whole seconds; a FormatException resets the duration to
                // zero, which also writes 0 back to the argument if the duration was not already
                // zero.
                Timespan = TimeSpan.FromSeconds((double)RalretraArgument.ValueAsInt32);
            }
            catch (FormatException)
            {
                Timespan = TimeSpan.Zero;
            }
        }
    }
}
