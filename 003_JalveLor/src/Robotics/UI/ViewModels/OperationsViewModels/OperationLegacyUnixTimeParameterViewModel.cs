/*
 * Edits a time-of-day parameter as separate hour, minute, second and AM/PM fields, converting
 * between them and a DateTime? held with the parameter's argument. When the argument changes,
 * OnRalretraArgumentChanged splits its value into the fields while _updatingValues is set. When a
 * field changes through its setter, GetSelectedDate recombines the fields with the stored date and
 * the result is written back. The current thread's culture, read once in the constructor, decides
 * whether hours are shown as 1–12 with a designator or as 0–23, and GetAmPmOffset converts between
 * the two forms in both directions.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public class OperationLegacyUnixTimeParameterViewModel : OperationParameterViewModel
    {
        /// <summary>
        /// Supplies the year, month and day; GetSelectedDate keeps these and replaces only the time
        /// parts.
        /// </summary>
        private DateTime? _valueAsDateTime;

        /// <summary>
        /// Display hour: 1–12 when IsMilitaryTime is true, otherwise 0–23.
        /// </summary>
        private int? _hours;

        private int? _minutes;

        private int? _seconds;

        private string _selectedDesignator;

        private CultureInfo _cultureInfo;

        private int _hourMaximum;

        private int _hourMinimum;

        private bool _updatingValues;

        public ObservableCollection<string> AmPmDesignators { get; set; } = new();

        public OperationLegacyUnixTimeParameterViewModel(RalretraParser.RalretraAttributeCompilation.CompiledAttributeCommand.Parameter parameterInfo) : base(parameterInfo)
        {
            SetUpCultureInfo();
        }

        /// <summary>
        /// True when the culture has a non-empty AM designator and a short or long time pattern
        /// containing a lowercase "h", the 12-hour specifier; patterns that use only "HH" give
        /// false.
        /// </summary>
        public bool IsMilitaryTime
        {
            get
            {
                var dateTimeFormatInfo = _cultureInfo.DateTimeFormat;
                return !string.IsNullOrEmpty(dateTimeFormatInfo.AMDesignator) &&
                       (dateTimeFormatInfo.ShortTimePattern.Contains("h") ||
                        dateTimeFormatInfo.LongTimePattern.Contains("h"));
            }
        }

        /// <summary>
        /// Formats the recombined fields with the culture's "G" pattern, so it reflects the editors
        /// rather than only the stored value.
        /// </summary>
        public string? DescriptiveString => GetSelectedDate()?.ToString(@"G");

        public DateTime? ValueAsDateTime
        {
            get => _valueAsDateTime;
            set
            {
                if (value == _valueAsDateTime) return;
                _valueAsDateTime = value;
                UpdateRalretraArgument();
                OnPropertyChanged(nameof(DescriptiveString));
                OnPropertyChanged(nameof(ValueAsDateTime));
            }
        }

        public int? Hours
        {
            get => _hours;
            set
            {
                // Null values and, below, out-of-range values are ignored without notification, so
                // the previous hour stays.
                if (!value.HasValue) return;
                if (IsMilitaryTime && value >= 0)
                {
                    // Folds any non-negative input onto 1–12: 0 and 12 become 12, 13 becomes 1 and
                    // 15 becomes 3. The half of the day comes from SelectedDesignator, not from
                    // this value.
                    _hours = value == 0 || value == 12 ? 12 : value % 12; ;
                }
                else if (value >= 0 && value <= 23)
                {
                    _hours = value;
                }
                else
                {
                    return;
                }
                UpdateRalretraArgument();
                OnPropertyChanged(nameof(DescriptiveString));
                OnPropertyChanged(nameof(Hours));
            }
        }

        public int? Minutes
        {
            get => _minutes;
            set
            {
                // Unlike Hours, minutes are ignored until a date value exists.
                if (!value.HasValue || !ValueAsDateTime.HasValue) return;
                if (value >= 0 && value <= 59)
                {      
                    _minutes = value;
                    UpdateRalretraArgument();
                    OnPropertyChanged(nameof(DescriptiveString));
                    OnPropertyChanged(nameof(Minutes));
                }
            }
        }

        public int? Seconds
        {
            get => _seconds;
            set
            {
                if (!value.HasValue || !ValueAsDateTime.HasValue) return;
                if (value >= 0 && value <= 59)
                {
                    _seconds = value;
                    UpdateRalretraArgument();
                    OnPropertyChanged(nameof(DescriptiveString));
                    OnPropertyChanged(nameof(Seconds));
                }


            }
        }

        public string SelectedDesignator
        {
            get => _selectedDesignator;
            // There is no equality check, so each assignment writes the argument again even when
            // the value is unchanged.
            set
            {
                _selectedDesignator = value;
                UpdateRalretraArgument();
                OnPropertyChanged();
                OnPropertyChanged(nameof(DescriptiveString));
            }
        }

        public int HourMaximum
        {
            get => _hourMaximum;
            set
            {
                _hourMaximum = value;
                OnPropertyChanged(nameof(HourMaximum));
            }
        }

        public int HourMinimum
        {
            get => _hourMinimum;
            set
            {
                _hourMinimum = value;
                OnPropertyChanged(nameof(HourMinimum));
            }
        }

        protected override void OnRalretraArgumentChanged()
        {
            base.OnRalretraArgumentChanged();
            try
            {
                try
                {
					// While this flag is set, UpdateRalretraArgument returns early. Without it, each
					// property assigned below would write a half-loaded time back to the argument.
					_updatingValues = true;

                    ValueAsDateTime = RalretraArgument?.ValueAsDateTime;
                    // Must be set before the offset below is computed, because GetAmPmOffset reads
                    // it. A null value does not compare as less than 12, so it selects PM.
                    SelectedDesignator = ValueAsDateTime?.TimeOfDay.Hours < 12
                        ? _cultureInfo.DateTimeFormat.AMDesignator
                        : _cultureInfo.DateTimeFormat.PMDesignator;
                    var hour = ValueAsDateTime?.TimeOfDay.Hours;
                    // Adding the offset and letting the Hours setter fold by 12 gives the display
                    // hour. For example, 15 with PM gives 27, which is stored as 3; 0 with AM
                    // stays 0 and is stored as 12; 12 with PM gets no offset and stays 12.
                    var amPmOffset = GetAmPmOffset(ValueAsDateTime?.TimeOfDay.Hours ?? 0);
                    // Cleared first so that a null hour, which the setter ignores, leaves no stale
                    // value behind.
                    _hours = null;
                    Hours = hour + amPmOffset;

                    _minutes = ValueAsDateTime?.TimeOfDay.Minutes;
                    _seconds = ValueAsDateTime?.TimeOfDay.Seconds;
                }
                catch (Exception)
                {
                    // Any failure while loading leaves every part empty rather than partly filled.
                    ValueAsDateTime = null;
                    SelectedDesignator = null;
                    _hours = null;
                    _minutes = null;
                    _seconds = null;
                }

                // Raised on both paths so bound editors re-read the loaded or cleared values.
                OnPropertyChanged(nameof(Hours));
                OnPropertyChanged(nameof(Minutes));
                OnPropertyChanged(nameof(Seconds));
                OnPropertyChanged(nameof(DescriptiveString));
            }
            finally
            {
                _updatingValues = false;
            }
        }

        private void UpdateRalretraArgument()
        {
            if (_updatingValues)
            {
                return;
            }

            // Composes the fields and passes the result to the UpdateRalretraArgument overload
            // that takes a DateTime?.
            DateTime? argValue = GetSelectedDate();
            UpdateRalretraArgument(argValue);
        }

        private DateTime? GetSelectedDate()
        {
            // Converts the display hour back to 24-hour form: 3 with PM gives 15, 12 with AM gives
            // 0, and 12 with PM stays 12.
            var hourAmOffset = GetAmPmOffset(Hours ?? 0);
            var hourEditorValue = Hours + hourAmOffset;
            // Missing parts default to year 1, January 1 and zero time.
            DateTime argument = new(ValueAsDateTime?.Year ?? 1,
                ValueAsDateTime?.Month ?? 1,
                ValueAsDateTime?.Day ?? 1,
                hourEditorValue ?? 0,
                Minutes ?? 0,
                Seconds ?? 0);
            // A result equal to DateTime.MinValue, such as no date together with 00:00:00, is
            // reported as null.
            return argument.Equals(DateTime.MinValue) ? null : argument;
        }

        private void SetUpCultureInfo()
        {
            // The culture is read only here, so later changes to the thread culture do not affect
            // this instance.
            _cultureInfo = Thread.CurrentThread.CurrentCulture;
            AmPmDesignators.Add(_cultureInfo.DateTimeFormat.AMDesignator);
            AmPmDesignators.Add(_cultureInfo.DateTimeFormat.PMDesignator);
            if (IsMilitaryTime)
            {
                HourMaximum = 12;
                HourMinimum = 1;
            }
            else
            {
                HourMaximum = 23;
                HourMinimum = 0;
            }
        }

        /// <summary>
        /// Returns the amount to add to an hour to move between the 12-hour and 24-hour forms,
        /// chosen by SelectedDesignator: -12 for 12 with AM, +12 for any other hour with PM, and 0
        /// otherwise or whenever IsMilitaryTime is false.
        /// </summary>
        private int GetAmPmOffset(int currentHour)
        {
            if (!IsMilitaryTime)
            {
                return 0;
            }
            else if (currentHour == 12)
            {
                if(Equals(SelectedDesignator, _cultureInfo.DateTimeFormat.AMDesignator))
                {
                    return -12;
                }
            }
            else if (Equals(SelectedDesignator, _cultureInfo.DateTimeFormat.PMDesignator))
            {
                return 12;
            }

            return 0;
        }
	}
}
