using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Format
{
    /// <summary>
    /// A model-free attribute: family, name and parameter values by name; list members carry their
    /// ListInfo.
    /// </summary>
    public class GenericAttribute
    {
        public GenericAttribute(string family, string name, Dictionary<string, object> parameters)
        {
            Family = family;
            Name = name;
            Parameters = parameters;
        }

        public string Family { get; }

        public string Name { get; }

        public Dictionary<string, object> Parameters { get; }

        public GenericListInfo ListInfo { get; set; }

        public bool IsPartOfList => ListInfo != null;

        public static GenericAttribute CreateListItemAttribute(string family, string name, Dictionary<string, object> parameters,
            string listName, string indexValue, ListType listType)
        {
            return new GenericAttribute(family, name, parameters)
            {
                ListInfo = new GenericListInfo(listName, indexValue, listType)
            };
        }
    }

    /// <summary>
    /// An attribute indexed by a parameter but not in an attribute list: it is grouped under the
    /// index type's name, then the index value.
    /// </summary>
    public class GenericGroupAttribute : GenericAttribute
    {
        public GenericGroupAttribute(string family, string name, Dictionary<string, object> parameters, string groupName, string indexValue)
            : base(family, name, parameters)
        {
            GroupName = groupName;
            IndexValue = indexValue;
        }

        public string GroupName { get; }

        public string IndexValue { get; }
    }

    /// <summary>
    /// A raw attribute whose data holds attributes of its own.
    /// </summary>
    public class GenericNestedObjectAttribute : GenericAttribute
    {
        public GenericNestedObjectAttribute(string family, string name, IEnumerable<GenericAttribute> subAttributes)
            : base(family, name, new Dictionary<string, object>())
        {
            SubAttributes = subAttributes.ToList();
        }

        public IReadOnlyList<GenericAttribute> SubAttributes { get; }
    }

    /// <summary>
    /// Where a list member sits: the list's name, the member's index value and the kind of list.
    /// </summary>
    public class GenericListInfo
    {
        public GenericListInfo(string listName, string indexValue, ListType listType)
        {
            ListName = listName;
            IndexValue = indexValue;
            ListType = listType;
        }

        public string ListName { get; }

        public string IndexValue { get; }

        public ListType ListType { get; }
    }
}
