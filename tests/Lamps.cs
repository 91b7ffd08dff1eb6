/*
 * Builds lamps, view models and handlers for the tests. Handler opens through Program.Open on a
 * fresh controller that serves as both link and node, on bank 51971 when no device lines are
 * given.
 */
using FeatureLampSelection;

/// <summary>
/// Builds the models and the handler that the tests use, joined as the start joins them.
/// </summary>
internal static class Lamps
{
    internal static LampSelection Lamp(int id, string type, int version)
    {
        var lamp = new LampSelection { Type = type };
        lamp.Id.Value = id;
        lamp.Version.Value = version;
        return lamp;
    }

    internal static LampSelectionViewModel Model(int selected, params LampSelection[] lamps)
    {
        var model = new LampSelectionViewModel("LampSelection", "Lamp Selection");
        // Clears whatever lamps the new model starts with, so it holds exactly the given ones.
        model.SelectableLamps.Parameters.Clear();
        model.SelectableLamps.Parameters.AddRange(lamps);
        model.SelectedLampIndex.Value = selected;
        return model;
    }

    internal static LampSelectionHandler Handler(LampSelectionViewModel model, params string[] deviceLines)
    {
        var device = new LampController(deviceLines.Length > 0 ? deviceLines : new[] { "bank 51971" });
        return Program.Open(device, device.Node, model);
    }
}
