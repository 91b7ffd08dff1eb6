using System.Collections.Generic;

namespace FeatureGenerics.ViewModel
{
    public static class ViewModelUtility
    {
        /// <summary>
        /// Invalid, with the message of the first invalid parameter, when any is invalid; else Valid.
        /// </summary>
        public static ParameterStatus GetCombinedStatus(List<Parameter> parameters, ref string message)
        {
            foreach (Parameter parameter in parameters)
            {
                if (!parameter.IsValid)
                {
                    message = parameter.StatusMessage;
                    return ParameterStatus.Invalid;
                }
            }

            return ParameterStatus.Valid;
        }
    }
}
