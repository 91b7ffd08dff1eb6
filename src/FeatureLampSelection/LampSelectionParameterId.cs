namespace FeatureLampSelection
{
    /// <summary>
    /// Keys of the lamp selection model's parameters.
    /// </summary>
    public static class LampSelectionParameterId
    {
        public const string SelectableLamps = "SelectableLamps";
        public const string SelectedLampIndex = "SelectedLampIndex";
    }
}
