/*
 * A parameter holding an ordered list of parameters of one type, with its status derived from
 * them. Clone and Copy fill the list with fresh clones of the source's items, so two containers
 * never share item objects. Clip and Validate first run on every item, then mark the container
 * Invalid with the first invalid item's message, or Valid when no item is invalid, which includes
 * an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A list of parameters, valid when all its items are.
    /// </summary>
    public class ContainerParameter<T> : Parameter where T : Parameter
    {
        public ContainerParameter(string name, string readableName)
            : base(name, readableName)
        {
        }

        public List<T> Parameters { get; } = new List<T>();

        public override bool Equals(Parameter other)
        {
            ContainerParameter<T> container = other as ContainerParameter<T>;
            // Equal only with the same count and pairwise equal items in the same order; another
            // parameter type gives false.
            return container != null && Parameters.Count == container.Parameters.Count
                && Parameters.Zip(container.Parameters, (item, otherItem) => item.Equals(otherItem)).All(isEqual => isEqual);
        }

        public override object Clone()
        {
            return CloneInto(new ContainerParameter<T>(Name, ReadableName));
        }

        /// <summary>
        /// Takes clones of the other's items.
        /// </summary>
        public override void Copy(Parameter other)
        {
            Parameters.Clear();
            // ValueChanged is raised once for the whole replacement, not once per item.
            Parameters.AddRange(((ContainerParameter<T>)other).Parameters.Select(item => (T)item.Clone()));
            InvokeValueChanged();
        }

        public override void Clip()
        {
            foreach (T parameter in Parameters)
                parameter.Clip();

            // When every item is valid only the status changes, and _message keeps what it held
            // before.
            _status = ViewModelUtility.GetCombinedStatus(Parameters.ToList<Parameter>(), ref _message);
        }

        public override void Validate()
        {
            foreach (T parameter in Parameters)
                parameter.Validate();

            _status = ViewModelUtility.GetCombinedStatus(Parameters.ToList<Parameter>(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            var serializedItem = new SerializedFeatureItemData(ReadableName, "", "", null);

            foreach (T parameter in Parameters)
                serializedItem.ItemValues.Add(parameter.Serialize());
            return serializedItem;
        }
    }
}
