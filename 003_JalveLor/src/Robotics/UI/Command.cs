/*
 * Wraps an Action as an ICommand for UI binding. Execute runs the handler, ignoring its parameter
 * and never checking CanExecute. CanExecute asks the predicate when one was given and otherwise
 * reports IsEnabled.
 */
namespace JalveLor.Robotics.UI
{
    using System;
    using System.Windows.Input;

    public class Command : ICommand
    {
        private readonly Action _handler;
        private readonly Predicate<object> _predicate;
        private bool _isEnabled = true;

        public Command(Action handler)
        {
            _handler = handler;
            _predicate = null;
        }

        public Command(Action handler, Predicate<object> predicate)
        {
            _handler = handler;
            _predicate = predicate;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Setting this raises CanExecuteChanged so bound controls ask again; once a predicate is
        /// given, the value no longer affects CanExecute.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            if (_predicate != null)
            {
                return _predicate(parameter);
            }

            return _isEnabled;
        }

        public void Execute(object parameter)
        {
            _handler();
        }
    }
}
