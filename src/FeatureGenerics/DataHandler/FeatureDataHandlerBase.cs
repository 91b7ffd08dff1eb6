using System;
using CommLayer;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

namespace FeatureGenerics.DataHandler
{
    /// <summary>
    /// Reads a feature's model from the device and writes it back through the feature's script.
    /// </summary>
    public abstract class FeatureDataHandlerBase
    {
        private readonly IFeatures _feature;
        private bool _configuring;
        private bool _succeeded;
        private string _resultMessage;

        protected FeatureDataHandlerBase(FeatureViewModel model, IFeatures feature)
        {
            Model = model;
            _feature = feature;
            FeatureId = model.FeatureId;
            Script.ActionCompleted += OnActionCompleted;
        }

        /// <summary>
        /// Raised when a Read or a Write ends: the state it ran in, whether it succeeded, and the
        /// message of its failure.
        /// </summary>
        public event Action<FeatureStates, bool, string> OperationFinished;

        public event Action<string, Exception> ErrorMessage;

        /// <summary>
        /// What the user sees and edits.
        /// </summary>
        public FeatureViewModel Model { get; }

        /// <summary>
        /// What a device operation fills.
        /// </summary>
        public FeatureViewModel TempModel { get; private set; }

        public string FeatureId { get; }

        public FeatureScript Script
        {
            get { return _feature.Script; }
        }

        public NetworkNode ReadNode
        {
            get { return _feature.ReadNode; }
        }

        public NetworkNode WriteNode
        {
            get { return _feature.WriteNode; }
        }

        public FeatureStates State { get; private set; }

        public abstract void ReadConfiguration();

        public abstract void WriteConfiguration();

        /// <summary>
        /// Takes the data of a completed read action.
        /// </summary>
        public abstract void HandleFeatureDataReceived(string featureName);

        public void Read()
        {
            Run(FeatureStates.Reading, ReadConfiguration);
        }

        public void Write()
        {
            Run(FeatureStates.Saving, WriteConfiguration);
        }

        protected void ExecuteReadWriteFunction(Action function, string featureName)
        {
            try
            {
                function();
            }
            catch (Exception e)
            {
                InvokeErrorMessage(e.Message, e);
                SetActionResultStatus(false, e.Message);
            }
        }

        /// <summary>
        /// Sets the result of the operation; a failure stays failed.
        /// </summary>
        protected void SetActionResultStatus(bool succeeded, string message)
        {
            if (succeeded || !_succeeded)
                return;

            _succeeded = false;
            _resultMessage = message;
        }

        protected void InvokeErrorMessage(string message, Exception exception)
        {
            ErrorMessage?.Invoke(message, exception);
        }

        private void Run(FeatureStates state, Action configuration)
        {
            State = state;
            _succeeded = true;
            _resultMessage = null;
            TempModel = (FeatureViewModel)Model.Clone();

            _configuring = true;
            configuration();
            _configuring = false;
            FinishWhenDone();
        }

        private void OnActionCompleted(string featureName, ReadWriteStatus readWrite, bool succeeded)
        {
            if (readWrite == ReadWriteStatus.Write)
                SetActionResultStatus(succeeded, featureName);
            else
                ExecuteReadWriteFunction(() => HandleFeatureDataReceived(featureName), featureName);

            // Answers that came at once inside the configuration call are finished by Run.
            if (!_configuring)
                FinishWhenDone();
        }

        private void FinishWhenDone()
        {
            if (State == FeatureStates.Idle || Script.IsBusy)
                return;

            if (State == FeatureStates.Reading && _succeeded)
            {
                Model.Copy(TempModel);
                Model.CorrectModelDelegate(Model);
            }

            FeatureStates finished = State;
            State = FeatureStates.Idle;
            OperationFinished?.Invoke(finished, _succeeded, _resultMessage);
        }
    }
}
