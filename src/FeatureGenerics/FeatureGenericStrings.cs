/*
 * Error and validation texts shared by the features; {0} takes a feature name or a model type
 * through string.Format.
 */
namespace FeatureGenerics
{
    /// <summary>
    /// Messages shared by the features.
    /// </summary>
    public static class FeatureGenericStrings
    {
        /// <summary>
        /// {0} names the feature whose model failed the check before saving.
        /// </summary>
        public const string DataHandler_Error_FeatureDataIsInvalid = "The data of feature {0} is not valid and cannot be saved.";
        public const string DataHandler_Error_LoadedDataIsNotValid = "The loaded data of feature {0} is not valid.";
        public const string Validator_ViewModelIsNull = "No view model was given.";
        public const string Validator_IncorrectModelProvided = "The view model given is not a {0} model.";
    }
}
