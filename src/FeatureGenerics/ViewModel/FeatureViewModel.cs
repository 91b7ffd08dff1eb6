using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics.Validator;

namespace FeatureGenerics.ViewModel
{
    /// <summary>
    /// The model of a feature: its parameters, and the validators that check and correct them.
    /// </summary>
    public abstract class FeatureViewModel
    {
        protected FeatureViewModel(string featureId, string readableName, int featureVersion, int? featureIdExtension)
        {
            FeatureId = featureId;
            ReadableName = readableName;
            FeatureVersion = featureVersion;
            FeatureIdExtension = featureIdExtension;
        }

        /// <summary>
        /// Raised when the model changed; true when a parameter's value changed.
        /// </summary>
        public event Action<FeatureViewModel, bool> ViewModelChanged;

        public string FeatureId { get; }

        public string ReadableName { get; }

        public int FeatureVersion { get; }

        public int? FeatureIdExtension { get; }

        public bool HasEnabled { get; }

        public Dictionary<string, Parameter> Parameters { get; protected set; }

        /// <summary>
        /// Checks the model after the user edited it.
        /// </summary>
        public ModelValidator ValidateModelDelegate { get; protected set; }

        /// <summary>
        /// Corrects the model after it was read or loaded.
        /// </summary>
        public ModelValidator CorrectModelDelegate { get; protected set; }

        public virtual bool IsValid
        {
            get { return Parameters.Values.All(parameter => parameter.IsValid); }
        }

        public abstract object Clone();

        /// <summary>
        /// Each parameter takes the values of the other model's parameter of the same key.
        /// </summary>
        public virtual void Copy(FeatureViewModel model)
        {
            foreach (KeyValuePair<string, Parameter> pair in Parameters)
                pair.Value.Copy(model.Parameters[pair.Key]);
        }

        public abstract bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration);

        public abstract void InitializeParameterDictionary();

        protected void InvokeViewModelChanged(bool parameterChanged)
        {
            ViewModelChanged?.Invoke(this, parameterChanged);
        }

        protected void SubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
                parameter.ValueChanged += OnParameterValueChanged;
        }

        protected void UnsubscribeEvents()
        {
            foreach (Parameter parameter in Parameters.Values)
                parameter.ValueChanged -= OnParameterValueChanged;
        }

        private void OnParameterValueChanged(Parameter parameter)
        {
            InvokeViewModelChanged(true);
        }
    }
}
