namespace Utility
{
    /// <summary>
    /// The names of the features' data tables.
    /// </summary>
    public static class FeatureSet
    {
        public static class LampSelection
        {
            public const string AvailableLamps = "AvailableLamps";
            public const string SelectedLamp = "SelectedLamp";
        }

        /// <summary>
        /// The same tables, as the second lamp script names them; the handler reads both under
        /// <see cref="LampSelection" />.
        /// </summary>
        public static class GenericLampSelection
        {
            public const string AvailableLamps = LampSelection.AvailableLamps;
            public const string SelectedLamp = LampSelection.SelectedLamp;
        }
    }
}
