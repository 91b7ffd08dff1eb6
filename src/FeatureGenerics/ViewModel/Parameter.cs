using System;

namespace FeatureGenerics.ViewModel
{
    public enum ParameterStatus
    {
        Valid,
        Invalid
    }

    /// <summary>
    /// A value of a feature's view model, with its validation status.
    /// </summary>
    public abstract class Parameter
    {
        protected ParameterStatus _status;
        protected string _message;

        protected Parameter(string name, string readableName)
        {
            Name = name;
            ReadableName = readableName;
        }

        /// <summary>
        /// Raised when the parameter's value changes.
        /// </summary>
        public event Action<Parameter> ValueChanged;

        public string Name { get; }

        public string ReadableName { get; }

        public ParameterStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string StatusMessage
        {
            get { return _message; }
            set { _message = value; }
        }

        public virtual bool IsValid
        {
            get { return _status == ParameterStatus.Valid; }
        }

        public abstract bool Equals(Parameter other);

        public abstract object Clone();

        /// <summary>
        /// Takes the values of the other parameter.
        /// </summary>
        public abstract void Copy(Parameter other);

        /// <summary>
        /// Moves the values into their limits.
        /// </summary>
        public abstract void Clip();

        /// <summary>
        /// Sets the status from the values.
        /// </summary>
        public abstract void Validate();

        public abstract SerializedFeatureItemData Serialize();

        /// <summary>
        /// Gives a new parameter this one's values and status.
        /// </summary>
        protected object CloneInto(Parameter clone)
        {
            clone.Copy(this);
            clone._status = _status;
            clone._message = _message;
            return clone;
        }

        protected void InvokeValueChanged()
        {
            ValueChanged?.Invoke(this);
        }
    }
}
