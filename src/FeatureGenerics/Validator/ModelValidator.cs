using FeatureGenerics.ViewModel;

namespace FeatureGenerics.Validator
{
    /// <summary>
    /// Checks a view model and marks or corrects its parameters.
    /// </summary>
    /// <param name="viewModel">view model instance</param>
    public delegate void ModelValidator(FeatureViewModel viewModel);
}
