/*
 * Groups attribute view models and keeps two summary flags in step with them. The constructor
 * works out both flags, so a group starts correct without waiting for an event. It also subscribes
 * to each attribute's PropertyChanged. When an attribute reports IsHidden or Edited, the matching
 * flag is worked out again over the whole list and the group raises its own change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    /// <summary>
    /// The attributes that share one index value (or all of them, without an index); hidden when
    /// every attribute is hidden, edited when any is edited.
    /// </summary>
    public class OperationGroupViewModel : INotifyPropertyChanged
    {
        private bool _isHidden;
        private bool _edited;

        public OperationGroupViewModel(IEnumerable<OperationAttributeBaseViewModel> attributes, string indexDescription = "", string indexValue = "")
        {
            // Copied once, so the attributes subscribed to are exactly those the flags are worked
            // out over. Items added to the source afterwards are neither watched nor counted.
            Attributes = attributes.ToList();
            IndexDescription = indexDescription;
            IndexValue = indexValue;
            foreach (var attribute in Attributes)
            {
                attribute.PropertyChanged += AttributeChanged;
            }

            // All is true on an empty list, so a group without attributes starts hidden, while Any
            // makes it start not edited.
            _isHidden = Attributes.All(x => x.IsHidden);
            _edited = Attributes.Any(x => x.Edited);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public IReadOnlyList<OperationAttributeBaseViewModel> Attributes { get; }

        public string IndexDescription { get; }

        public string IndexValue { get; }

        /// <summary>
        /// Only the description counts, so a group with an index value but an empty description
        /// reports no index.
        /// </summary>
        public bool HasIndex => !string.IsNullOrEmpty(IndexDescription);

        /// <summary>
        /// Both setters raise PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool IsHidden { get => _isHidden; set { _isHidden = value; OnPropertyChanged(); } }

        public bool Edited { get => _edited; set { _edited = value; OnPropertyChanged(); } }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Other property names are ignored. The handlers stay attached, so each attribute keeps a
        /// reference to this group.
        /// </summary>
        private void AttributeChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OperationAttributeBaseViewModel.IsHidden):
                    IsHidden = Attributes.All(x => x.IsHidden);
                    break;
                case nameof(OperationAttributeBaseViewModel.Edited):
                    Edited = Attributes.Any(x => x.Edited);
                    break;
            }
        }
    }
}
