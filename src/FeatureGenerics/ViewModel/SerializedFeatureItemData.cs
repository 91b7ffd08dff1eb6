/*
 * A parameter's text form for saving: name, value, unit and description are fixed at construction,
 * and ItemValues holds the child items that a container adds, one per contained parameter.
 */
using System.Collections.Generic;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A parameter as text, with the items it holds.
    /// </summary>
    public class SerializedFeatureItemData
    {
        public SerializedFeatureItemData(string name, string value, string unit, string description)
        {
            Name = name;
            Value = value;
            Unit = unit;
            Description = description;
        }

        public string Name { get; }

        public string Value { get; }

        public string Unit { get; }

        public string Description { get; }

        /// <summary>
        /// Filled after construction, in the container's item order.
        /// </summary>
        public List<SerializedFeatureItemData> ItemValues { get; } = new List<SerializedFeatureItemData>();
    }
}
