/*
 * Models a lamp selection as a composite parameter with an integer Id, an integer Version and a
 * free Type string. Id and Version are registered in a keyed dictionary, and that dictionary
 * drives validity, clipping, validation, equality and serialization. Each constructor fills the
 * dictionary through Initialize. The copy constructor does so only after cloning, so the
 * dictionary refers to the clones. Type lives outside the dictionary and is handled separately by
 * equality, copying and text output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics.ViewModel;

namespace FeatureLampSelection
{
    public class LampSelection : Parameter, IComparable
    {
        /// <summary>
        /// Holds the same objects as _id and _version, so a change made through a field is seen
        /// through the dictionary too.
        /// </summary>
        private readonly Dictionary<string, Parameter> _parameters = new Dictionary<string, Parameter>();

        private readonly Parameter<int> _id = new Parameter<int>(StringLookup.cz(33950), Strings.IdDescription);
        private readonly Parameter<int> _version = new Parameter<int>(StringLookup.cz(33942), Strings.VersionDescription);

        public Parameter<int> Id
        {
            get { return _id; }
        }

        public string Type { get; set; }

        public Parameter<int> Version
        {
            get { return _version; }
        }

        public override bool IsValid
        {
            get
            {
                // Starts true and ANDs every entry without stopping early, so an empty dictionary
                // counts as valid and a single invalid parameter makes the whole selection
                // invalid.
                bool isValid = true;
                foreach (Parameter parameter in _parameters.Values)
                    isValid &= parameter.IsValid;

                return isValid;
            }
        }

        internal Dictionary<string, Parameter> Parameters
        {
            get { return _parameters; }
        }

        public override bool Equals(Parameter other)
        {
            LampSelection lampSelection = other as LampSelection;
            if (lampSelection == null)
            {
                return false;
            }

            bool isEqual = true;
            // Looks up each of this instance's keys in the other's dictionary; both dictionaries
            // are filled by Initialize with the same keys, so the lookups line up.
            foreach (var pair in _parameters)
            {
                isEqual &= pair.Value.Equals(lampSelection.Parameters[pair.Key]);
            }

            return isEqual && Type.Equals(lampSelection.Type);
        }

        public override string ToString()
        {
            string text = string.Empty;
            text += string.Format(_id.Name + StringLookup.cz(33893) + _id.Value + Environment.NewLine);
            text += string.Format("Type=" + Type + Environment.NewLine);
            text += string.Format(_version.Name + StringLookup.cz(33893) + _version.Value + Environment.NewLine);
            return text;
        }

        public override object Clone()
        {
            return new LampSelection(this);
        }

        public LampSelection()
            : base(Strings.LampSelectionTitle, "")
        {
            // Runs before the limits are set, but the dictionary holds references, so the later
            // settings on _id and _version still apply to its entries.
            Initialize();

            _id.Max = ConstantLookup.dc(43);
            _id.Min = 0;
            _id.Value = 0;
            _id.Validate();

            _version.Max = ConstantLookup.dc(46);
            _version.Min = 0;
            _version.Value = 0;
            _version.Validate();

            Type = string.Empty;
        }

        private LampSelection(LampSelection otherLampSelection)
            : base(otherLampSelection.Name, "")
        {
            // The clones must be assigned before Initialize registers them, otherwise the
            // dictionary would hold the default objects from the field initializers rather than
            // the copied ones.
            _id = (Parameter<int>)otherLampSelection.Id.Clone();
            _version = (Parameter<int>)otherLampSelection.Version.Clone();

            Type = otherLampSelection.Type;

            Initialize();
        }

        public int CompareTo(object obj)
        {
            var lampSelection = (LampSelection)obj;
            // Compares the other Id to this one, giving descending order: with this Id 2 and the
            // other Id 5, the result is positive, so this sorts after the other.
            return lampSelection.Id.Value.CompareTo(Id.Value);
        }

        public override bool Equals(object obj)
        {
            var lampSelection = obj as LampSelection;
            if (lampSelection == null)
            {
                return false;
            }

            bool isEqual = true;
            foreach (var pair in _parameters)
            {
                isEqual &= pair.Value.Equals(lampSelection.Parameters[pair.Key]);
            }

            return isEqual && Type.Equals(lampSelection.Type);
        }
        public override int GetHashCode()
        {
            // A constant hash puts every instance in one bucket, which keeps hashing consistent
            // with Equals whatever the parameter values are.
            return 1;
        }

        public override void Copy(Parameter other)
        {
            // Throws InvalidCastException if other is not a LampSelection; values are copied into
            // the existing parameter objects, so the dictionary entries stay current.
            var lampSelection = (LampSelection)other;

            _id.Copy(lampSelection.Id);

            Type = lampSelection.Type;

            _version.Copy(lampSelection.Version);
        }

        public override void Clip()
        {
            foreach (Parameter parameter in _parameters.Values)
                parameter.Clip();

            // Clips every child first, then sets this item's status and message from the combined
            // child results.
            _status = ViewModelUtility.GetCombinedStatus(_parameters.Values.ToList(), ref _message);
        }

        public override void Validate()
        {
            foreach (Parameter parameter in _parameters.Values)
                parameter.Validate();

            _status = ViewModelUtility.GetCombinedStatus(_parameters.Values.ToList(), ref _message);
        }

        public override SerializedFeatureItemData Serialize()
        {
            // Only the dictionary entries are written as item values; Type is not among them.
            var serializedItem = new SerializedFeatureItemData(ReadableName, "", "", null);

            foreach (Parameter parameter in _parameters.Values)
                serializedItem.ItemValues.Add(parameter.Serialize());
            return serializedItem;
        }

        private void Initialize()
        {
            _parameters.Add(StringLookup.cz(32933), _id);
            _parameters.Add(StringLookup.cz(32957), _version);
        }
    }
}
