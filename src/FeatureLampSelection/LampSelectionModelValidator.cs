namespace FeatureLampSelection
{
    using System;
    using FeatureGenerics.ViewModel;
    using FeatureGenerics;

    /// <summary>
    /// Lamp Selection model validator implementation
    /// </summary>
    public static class LampSelectionModelValidator
    {
        /// <summary>
        /// Validates Lamp Selection view model
        /// </summary>
        /// <param name="viewModel">view model instance</param>
        internal static void ValidateViewModel(FeatureViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
            }

            // A model of another type gives null from 'as' and is rejected below, not cast.
            LampSelectionViewModelData lampSelectionModel = viewModel as LampSelectionViewModelData;
            if (lampSelectionModel == null)
            {
                throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "Lamp Selection"));
            }

            // Calls the overload that takes the concrete type, which holds the real checks.
            ValidateModel(lampSelectionModel);
        }

        /// <summary>
        /// Validates Lamp Selection model
        /// </summary>
        /// <param name="viewModel">view model instance</param>
        internal static void ValidateModel(FeatureViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentException(FeatureGenericStrings.Validator_ViewModelIsNull);
            }

            LampSelectionViewModelData lampSelectionModel = viewModel as LampSelectionViewModelData;
            if (lampSelectionModel == null)
            {
                throw new ArgumentException(string.Format(FeatureGenericStrings.Validator_IncorrectModelProvided, "Lamp Selection"));
            }

            // Overload resolution chooses the private method because the argument already has the
            // concrete type, so this does not call itself.
            ValidateModel(lampSelectionModel);
        }

        /// <summary>
        /// Validates Lamp Selection model
        /// </summary>
        /// <param name="concreteViewModel">instance of view model</param>
        private static void ValidateModel(LampSelectionViewModelData concreteViewModel)
        {
            // An empty lamp list marks the list invalid but does not return, so the checks below
            // still run.
            if (concreteViewModel.SelectableLamps.Parameters.Count < 1)
            {
                concreteViewModel.SelectableLamps.Status = ParameterStatus.Invalid;
                concreteViewModel.SelectableLamps.StatusMessage = string.Empty;
            }

            // With no lamps this sets Max to -1.
            concreteViewModel.SelectedLampIndex.Max = concreteViewModel.SelectableLamps.Parameters.Count - 1;

            // Make sure the Lamp ID given is valid
            if (concreteViewModel.SelectedLampIndex.Value == -1)
            {
                concreteViewModel.SelectedLampIndex.Value = 0;
                concreteViewModel.SelectedLampIndex.Status = ParameterStatus.Invalid;
                concreteViewModel.SelectedLampIndex.StatusMessage = string.Empty;
            }
            else
            {
                // An index from 0 to Max is valid; any other is marked invalid.
                concreteViewModel.SelectedLampIndex.Validate();
            }
        }
    }
}
