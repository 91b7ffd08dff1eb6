/*
 * Holds the lamp-selection settings as two entries in the inherited Parameters dictionary: the
 * selected lamp index and a container of selectable lamps. The data class builds that dictionary,
 * installs the validate and correct delegates, and bounds the index. The sealed subclass adds
 * event subscription and detaches it around Copy. Clone goes through a private copy constructor.
 * Device equality compares the enabled flag, index and version, and compares lamps by id
 * regardless of order.
 */
using CommLayerInterface;
using Utility;
using FeatureGenerics.Validator;
using FeatureGenerics.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace FeatureLampSelection
{
    public sealed class LampSelectionViewModel : LampSelectionViewModelData
    {
        public LampSelectionViewModel(string featureId, string readableName,
            int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            // Runs after the base constructor, so the parameter dictionary already exists when
            // events are attached.
            SubscribeEvents();
        }

        public override void Copy(FeatureViewModel model)
        {
            // Events stay detached while base.Copy overwrites the values and are reattached before
            // the change notification at the end. base.Copy here resolves to
            // LampSelectionViewModelData.Copy, which raises its own notification first.
            UnsubscribeEvents();

            base.Copy(model);

            SubscribeEvents();
            InvokeViewModelChanged(false);
        }
    }

    public class LampSelectionViewModelData : FeatureViewModel
    {
        #region Properties

        public Parameter<int> SelectedLampIndex
        {
            get
            {
                // The cast holds because InitializeParameterDictionary stores a Parameter<int>
                // under this key.
                return (Parameter<int>)Parameters[LampSelectionParameterId.SelectedLampIndex];
            }
        }

        public ContainerParameter<LampSelection> SelectableLamps
        {
            get
            {
                return (ContainerParameter<LampSelection>)Parameters[LampSelectionParameterId.SelectableLamps];
            }
        }

        public override bool IsValid
        {
            get
            {
                bool isValid = base.IsValid;

                // With no lamps the result is just base.IsValid; otherwise every lamp must also be
                // valid.
                foreach (LampSelection selectableLamp in SelectableLamps.Parameters)
                    isValid &= selectableLamp.IsValid;

                return isValid;
            }
        }
        #endregion

        #region Constructors

        public LampSelectionViewModelData(string featureId, string readableName,
            int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            ValidateModelDelegate = LampSelectionModelValidator.ValidateViewModel;

            // Must run before the Min/Max lines below, which read from the dictionary it creates.
            InitializeParameterDictionary();
            CorrectModelDelegate = LampSelectionModelValidator.ValidateModel;
                        
            // The fresh dictionary holds exactly one default lamp, so Max = 1 - 1 = 0, and the
            // index range starts as just 0.
            SelectedLampIndex.Max = SelectableLamps.Parameters.Count - 1;
            SelectedLampIndex.Min = 0;
            SelectedLampIndex.Value = 0;
        }

        /// <summary>
        /// Builds a fresh dictionary and then copies values through FeatureViewModel.Copy, not the
        /// override, so no change notification is raised.
        /// </summary>
        private LampSelectionViewModelData(LampSelectionViewModelData model) :
            base(model.FeatureId, model.ReadableName, model.FeatureVersion, model.FeatureIdExtension)
        {
            ValidateModelDelegate = LampSelectionModelValidator.ValidateViewModel;

            InitializeParameterDictionary();
            base.Copy(model);
            CorrectModelDelegate = LampSelectionModelValidator.ValidateModel;                        
        }
        #endregion

        #region Methods

        public override object Clone()
        {
            // Returns the data class rather than the sealed subclass, so the clone has no event
            // subscription.
            return new LampSelectionViewModelData(this);
        }

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration)
        {
            LampSelectionViewModelData otherVM = other as LampSelectionViewModelData;

            // A null or differently typed model is never equal.
            if (otherVM == null) return false;

            bool isEqual = HasEnabled == otherVM.HasEnabled;

            isEqual &= SelectedLampIndex.Value == otherVM.SelectedLampIndex.Value;
            isEqual &= FeatureVersion == otherVM.FeatureVersion;


            // Both models hold as many lamps, and each of our lamp ids appears in the other model,
            // so a different order still compares equal.
            isEqual &= SelectableLamps.Parameters.Count == otherVM.SelectableLamps.Parameters.Count;
            // Ids are matched only one way, so ours {1,1} against theirs {1,2} still counts as
            // equal: counts 2 = 2 and id 1 is found in both.
            foreach (LampSelection selectableLamp in SelectableLamps.Parameters)
                isEqual &= otherVM.SelectableLamps.Parameters.Any(x => x.Id.Value == selectableLamp.Id.Value);

            return isEqual;
        }

        public override void Copy(FeatureViewModel model)
        {
            base.Copy(model);

            // Raises the change notification once after every copied value is in place.
            InvokeViewModelChanged(false);
        }

        /// <summary>
        /// Replaces Parameters with a new dictionary and is called from both constructors. Being
        /// sealed, it cannot be overridden to behave differently during construction.
        /// </summary>
        public sealed override void InitializeParameterDictionary()
        {
            ContainerParameter<LampSelection> selectableLamps = new ContainerParameter<LampSelection>(
                LampSelectionParameterId.SelectableLamps, Strings.CaptionText);

            selectableLamps.Parameters.Add(new LampSelection());

            Parameters = new Dictionary<string, Parameter>
            {
                {LampSelectionParameterId.SelectableLamps, selectableLamps},
                {LampSelectionParameterId.SelectedLampIndex, new Parameter<int>(LampSelectionParameterId.SelectedLampIndex, Strings.HelpText)}
            };
        }
        #endregion
    }
}
