/*
 * Wraps operation attribute view-models in a collection of groups, either as one group labelled
 * with a fixed generic name or as several groups split by each attribute's index parameter. Both
 * constructors subscribe to the Groups collection before adding groups, so added groups get a
 * PropertyChanged handler. Group changes roll up to the collection: IsHidden is true only when
 * every group is hidden, and Edited is true when any group is edited. Both raise PropertyChanged
 * for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using JalveLor.RalretraParser.RalretraAttributeCompilation;


namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    [DebuggerDisplay("OperationCollectionViewModel: {CollectionDescription}")]
    public class OperationCollectionViewModel : INotifyPropertyChanged
    {

        #region Publics

        public const string GenericAttributesCollectionDescription = "Attributes";
        public const string GenericActionsCollectionDescription = "Actions";


        public OperationCollectionViewModel(IEnumerable<OperationAttributeBaseViewModel> attributes, OperationCollectionType collectionType)
        {

            // The handler is attached first so that any change event raised by the Add below
            // reaches OnGroupsChanged.
            SetUpGroups();
            Groups.Add(new OperationGroupViewModel(attributes));
            switch (collectionType)
            {

                case OperationCollectionType.GenericAttributes:
                    CollectionDescription = GenericAttributesCollectionDescription;
                    break;
                case OperationCollectionType.GenericActions:
                    CollectionDescription = GenericActionsCollectionDescription;
                    break;
                // Unknown or any other value throws here, before CollectionType is assigned.
                default:
                    throw new InvalidOperationException($"Could not establish generic name based on collection type: {collectionType}");
            }
            CollectionType = collectionType;
        }

        public OperationCollectionViewModel(IEnumerable<OperationAttributeBaseViewModel> attributes, CompiledGroupByProperty groupBy, OperationCollectionType collectionType = OperationCollectionType.Unknown)
        {
            CollectionType = collectionType;
            SetUpGroups();
            // With no groupBy the collection stays empty with no description, so IsHidden keeps
            // its initial true and HasCollectionDescription is false.
            if (groupBy == null)
            {
                return;
            }

            // The anonymous key compares by value, so attributes indexed (Axis, 1), (Axis, 2),
            // (Axis, 1) form two groups in first-seen order, the first holding two attributes.
            // First throws if an attribute has no index parameter.
            foreach (var attributeGroup in attributes.GroupBy(x =>
            {
                OperationParameterViewModel p = x.Parameters.First(y => y.IsIndex);
                return new { p.IndexDescription, p.IndexValue };
            }))
            {
                Groups.Add(new OperationGroupViewModel(attributeGroup.ToList(), attributeGroup.Key.IndexDescription, attributeGroup.Key.IndexValue));
            }

            // Name wins; Description is used only when Name is null or empty.
            CollectionDescription = string.IsNullOrEmpty(groupBy.Name) ? groupBy.Description : groupBy.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasCollectionDescription => !string.IsNullOrEmpty(CollectionDescription);

        /// <summary>
        /// Setting this also notifies HasCollectionDescription, because that value is derived from
        /// this one.
        /// </summary>
        public string CollectionDescription
        {
            get => _collectionDescription;
            set
            {
                _collectionDescription = value;
                OnPropertyChanged(nameof(CollectionDescription));
                OnPropertyChanged(nameof(HasCollectionDescription));
            }
        }

        public OperationCollectionType CollectionType { get; }

        [Obsolete("Use CollectionType instead")]
        public bool IsGenericAttributesCollection => CollectionType == OperationCollectionType.GenericAttributes;

        public JalveLorUiCollection<OperationGroupViewModel> Groups { get; } = new JalveLorUiCollection<OperationGroupViewModel>();

        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        public bool Edited
        {
            get => _edited;
            set
            {
                _edited = value;
                OnPropertyChanged(nameof(Edited));
            }
        }

        #endregion

        #region Protected and private

        /// <summary>
        /// Every caller here passes nameof explicitly, so CallerMemberName only applies to callers
        /// outside this code.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void SetUpGroups() => Groups.JalveLorUiCollectionChanged += OnGroupsChanged;

        /// <summary>
        /// Removed groups are detached so they stop updating this collection, and added groups are
        /// attached. IsHidden is recomputed from what remains, but Edited is not.
        /// </summary>
        private void OnGroupsChanged(CollectionChangedEventArgs<OperationGroupViewModel> args)
        {
            if (args.OldItems != null)
            {
                foreach (OperationGroupViewModel item in args.OldItems)
                {
                    item.PropertyChanged -= GroupViewModelChanged;
                }
            }
            
            if (args.NewItems != null)
            {
                foreach (OperationGroupViewModel item in args.NewItems)
                {
                    item.PropertyChanged += GroupViewModelChanged;
                }
            }

            // All over an empty Groups yields true, so removing every group marks the collection
            // hidden.
            IsHidden = Groups.All(x => x.IsHidden);
            OnPropertyChanged(nameof(Groups));
        }

        /// <summary>
        /// Changes to any other group property are ignored.
        /// </summary>
        private void GroupViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OperationGroupViewModel.IsHidden):
                    IsHidden = Groups.All(x => x.IsHidden);
                    break;
                case nameof(OperationGroupViewModel.Edited):
                    Edited = Groups.Any(x => x.Edited);
                    break;
            }
        }

        private string _collectionDescription;
        private bool _edited;
        /// <summary>
        /// Starts true, which matches what All returns over the still-empty Groups.
        /// </summary>
        private bool _isHidden = true;
        #endregion
    }
}
