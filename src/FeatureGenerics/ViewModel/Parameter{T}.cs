/*
 * A comparable value with Min and Max limits. Setting Value always raises ValueChanged, even when
 * the value is the same. Validate marks Invalid when the value lies outside Min..Max inclusive,
 * and Clip first pulls it to the nearer limit; neither sets a message.
 */
using System;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// A single value with its limits.
    /// </summary>
    public class Parameter<T> : Parameter where T : IComparable<T>
    {
        private T _value;

        public Parameter(string name, string readableName)
            : base(name, readableName)
        {
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                InvokeValueChanged();
            }
        }

        public T Min { get; set; }

        public T Max { get; set; }

        public override bool Equals(Parameter other)
        {
            Parameter<T> parameter = other as Parameter<T>;
            // Only Value is compared; Min, Max and status play no part.
            return parameter != null && Equals(_value, parameter.Value);
        }

        public override object Clone()
        {
            return CloneInto(new Parameter<T>(Name, ReadableName));
        }

        /// <summary>
        /// Takes Value, Min and Max; the status stays.
        /// </summary>
        public override void Copy(Parameter other)
        {
            Parameter<T> parameter = (Parameter<T>)other;
            Min = parameter.Min;
            Max = parameter.Max;
            // The limits are set before Value, so handlers of the change that Value raises already
            // see the new limits.
            Value = parameter.Value;
        }

        public override void Clip()
        {
            // With Min 0 and Max 10, a value of 12 becomes 10 and is Valid; with Min 5 and Max 3,
            // a value of 4 becomes 5 and Validate still marks it Invalid.
            if (_value.CompareTo(Min) < 0)
                Value = Min;
            else if (_value.CompareTo(Max) > 0)
                Value = Max;

            Validate();
        }

        public override void Validate()
        {
            bool outside = _value.CompareTo(Min) < 0 || _value.CompareTo(Max) > 0;
            _status = outside ? ParameterStatus.Invalid : ParameterStatus.Valid;
        }

        public override SerializedFeatureItemData Serialize()
        {
            return new SerializedFeatureItemData(ReadableName, Convert.ToString(_value), "", null);
        }
    }
}
