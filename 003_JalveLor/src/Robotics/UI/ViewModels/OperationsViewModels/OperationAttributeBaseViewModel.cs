/*
 * Holds the UI state for one compiled attribute: its parameter view models, an edited flag rolled
 * up from them, visibility before the first fetch, and a short-lived success flag. The constructor
 * subscribes to the parameter collection so that each parameter added later reports its property
 * changes back here. CreateParameters rebuilds that collection from the compiled attribute's
 * parameters and asks subclasses for each starting argument and display name. Flags such as
 * HasParameters and IsSet are recomputed from CompiledAttributeInfo on every read, and the setters
 * raise PropertyChanged through OnPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using JalveLor.Robotics.MowerInterface;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;
using System.Windows.Input;
using System.Threading.Tasks;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public abstract partial class OperationAttributeBaseViewModel : INotifyPropertyChanged
    {
        protected OperationAttributeBaseViewModel(IMowerNode mowerNode, IOperationSendHelper sendHelper, CompiledAttribute? compiledAttribute = null)
        {
            _mowerNode = mowerNode;
            _sendHelper = sendHelper;

            // When the global setting asks for it, the attribute starts hidden and _initialFetch
            // stays set for derived classes to check. Otherwise it is visible from the start.
            if (GlobalOperationSettings.ShouldHideBeforeInitialFetch)
            {
                _initialFetch = true;
                IsHidden = true;
            }
            else
            {
                _initialFetch = false;
                IsHidden = false;
            }

            if (compiledAttribute != null)
            {
                CompiledAttributeInfo = compiledAttribute;
                Name = compiledAttribute.Name;
            }

            Parameters = new ObservableCollection<OperationParameterViewModel>();
            // Added parameter view models are hooked to ParameterViewModelChanged so their Edited
            // changes roll up into this attribute, and removed ones listed in OldItems are
            // unhooked.
            Parameters.CollectionChanged += (_, args) =>
            {
                if (args.NewItems != null)
                    foreach (var item in args.NewItems.Cast<OperationParameterViewModel>())
                        item.PropertyChanged += ParameterViewModelChanged;

                if (args.OldItems != null)
                    foreach (var item in args.OldItems.Cast<OperationParameterViewModel>())
                        item.PropertyChanged -= ParameterViewModelChanged;
            };
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public ICommand? GetCommand { get; protected set; }
        public ICommand? SetCommand { get; protected set; }

        public CompiledAttribute CompiledAttributeInfo { get; }

        /// <summary>
        /// Index parameters are not counted as user parameters here or in HasMultipleParameters.
        /// For example, three parameters of which one is an index give 3 - 1 = 2, so
        /// HasMultipleParameters is true.
        /// </summary>
        public bool HasParameters => CompiledAttributeInfo.Parameters.Any(x => !x.IsIndex);
        public bool HasMultipleParameters => (CompiledAttributeInfo.Parameters.Count - CompiledAttributeInfo.Parameters.Count(x => x.IsIndex)) > 1;
        /// <summary>
        /// Parameters are shown separately when there is more than one non-index parameter, or when
        /// an action has at least one non-index parameter.
        /// </summary>
        public bool DisplaySeparateParameters => HasMultipleParameters || (IsAction && HasParameters);
        public bool ShowName => HasMultipleParameters;
        /// <summary>
        /// Unlike HasParameters, this also counts index parameters that are not read-only.
        /// </summary>
        public bool HasEditableParameters => CompiledAttributeInfo.Parameters.Any(x => !x.IsReadonly);
        public bool IsSet => HasEditableParameters && !IsAction;
        public bool IsAction => CompiledAttributeInfo.AttributeType == CompiledAttributeType.Action;
        public bool IsRawAttribute => CompiledAttributeInfo.AttributeType == CompiledAttributeType.Raw;

        public ObservableCollection<OperationParameterViewModel> Parameters { get; }

        public bool IsHidden { get { return _isHidden; } set { _isHidden = value; OnPropertyChanged(nameof(IsHidden)); } }
        public bool Highlighted { get { return _highlighted; } set { _highlighted = value; OnPropertyChanged(nameof(Highlighted)); } }
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged(nameof(Name)); } }

        public bool Edited { get { return _edited; } set { _edited = value; OnPropertyChanged(nameof(Edited)); } }

        public bool HasAttachedStateMachine { get { return _hasAttachedStateMachine; } set { _hasAttachedStateMachine = value; OnPropertyChanged(nameof(HasAttachedStateMachine)); } }

        public bool InDashboard { get { return _inDashboard; } set { _inDashboard = value; OnPropertyChanged(nameof(InDashboard)); } }

        public bool? ExecutionSuccess
        {
            get
            {
                return _executionSuccess;
            }
            set
            {
                _executionSuccess = value;

                // A true result starts a one-shot 1000 ms timer that sets the value back to null
                // and disposes the timer. The Elapsed handler runs on a thread-pool thread, so the
                // reset and its notifications come from that thread. A false or null result stays
                // until it is set again.
                if (value == true)
                {
                    var t = new System.Timers.Timer(1000);
                    t.Elapsed += delegate (object _, ElapsedEventArgs args)
                    {
                        ExecutionSuccess = null;
                        t.Dispose();
                    };
                    t.AutoReset = false;
                    t.Enabled = true;
                }

                OnPropertyChanged(nameof(ExecutionSuccess));
                // Saved is derived from ExecutionSuccess, so bindings to it must be told to reread
                // it as well.
                OnPropertyChanged(nameof(Saved));
            }
        }

        /// <summary>
        /// Saved is true only while a successful execution is showing on an edited attribute. When
        /// the timer resets ExecutionSuccess to null, Saved turns false again.
        /// </summary>
        public bool Saved => ExecutionSuccess == true && Edited;

        public string? ExecutionMessage
        {
            get { return _executionMessage; }
            set { _executionMessage = value; OnPropertyChanged(nameof(ExecutionMessage)); }
        }

        public virtual bool AllowedInDashboard => true;

        /// <summary>
        /// The default does nothing and completes at once. Subclasses override it to fetch or
        /// refresh values.
        /// </summary>
        public virtual Task UpdateParametersAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every compiled parameter gets one view model, index parameters included, and each
        /// receives the same index description and value. Clearing first prevents duplicates when
        /// the list is rebuilt.
        /// </summary>
        protected void CreateParameters(string indexDescription, string indexValue)
        {
            Parameters.Clear();

            foreach (var parameter in CompiledAttributeInfo.Parameters)
            {
                // A parameter that is neither a simple nor a complex type keeps NotFound and an
                // empty type description.
                RalretraSimpleType type = RalretraSimpleType.NotFound;
                bool hasSuggestedValues = false;
                string typeDescription = string.Empty;

                var parameterName = GetParameterName(parameter);

                switch (parameter)
                {
                    case CompiledAttributeCommand.SimpleTypeParameter st:
                        type = st.Type;
                        break;

                    case CompiledAttributeCommand.ComplexTypeParameter ct:
                        type = ct.CompiledType.Type;
                        // Suggested values are offered only when the complex type defines enum
                        // values.
                        hasSuggestedValues = ct.CompiledType.EnumValues != null;
                        typeDescription = ct.CompiledType.Name;
                        break;
                }

                var initValue = GetRalretraArgumentForParameter(parameter);
                Parameters.Add(GlobalOperationSettings.OperationFactory.CreateParameterViewModel(type, parameter, indexDescription, indexValue, parameterName, initValue, typeDescription, hasSuggestedValues));
            }

            // These notifications are raised after the rebuild so that bindings reread the counts.
            OnPropertyChanged(nameof(ShowName));
            OnPropertyChanged(nameof(HasEditableParameters));
        }

        protected static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        protected readonly IMowerNode _mowerNode;
        protected readonly IOperationSendHelper _sendHelper;

        protected bool _initialFetch;

        private bool _edited;

        private string _name;

        private bool _highlighted;
        private bool _isHidden;
        private bool _hasAttachedStateMachine;
        private bool _inDashboard;

        private bool? _executionSuccess;
        private string _executionMessage;

        /// <summary>
        /// The argument a parameter view model starts with and edits.
        /// </summary>
        protected abstract RalretraArgument GetRalretraArgumentForParameter(CompiledAttributeCommand.Parameter parameter);

        protected virtual string GetParameterName(CompiledAttributeCommand.Parameter parameter)
        {
            return parameter.Name;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ParameterViewModelChanged(object? sender, PropertyChangedEventArgs e)
        {
            // This compares against the string "Edited", which matches the parameter view model's
            // property of the same name. Attributes with no editable parameters never become
            // Edited, and actions do so only when the global setting allows it.
            if (e.PropertyName == nameof(Edited))
            {
                if (!HasEditableParameters)
                {
                    return;
                }

                if (CompiledAttributeInfo.AttributeType == CompiledAttributeType.Action && !GlobalOperationSettings.ShouldSignalEditedActions)
                {
                    return;
                }

                // The flag is recomputed over all parameters, so reverting one parameter clears
                // Edited only if no other parameter is still edited.
                Edited = Parameters.Any(x => x.Edited);
            }
        }
    }
}
