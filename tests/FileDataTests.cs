/*
 * Checks the handler's save and load of feature data. GetFeatureData turns a view model into lamp
 * tables, and SetFeatureData builds a new model from such tables. A failure shows up as an empty
 * or null result together with an ErrorMessage event.
 */
using System.Data;
using System.Linq;
using FeatureGenerics.DataHandler;
using FeatureLampSelection;
using Utility;
using Xunit;
using static Lamps;

public class FileDataTests
{
    /// <summary>
    /// Gives each row of the item's table as its values: id, type, version.
    /// </summary>
    private static object[][] Rows(FeatureData data, string item)
    {
        return data.ItemData[item].FeatureData.Rows.Cast<DataRow>().Select(row => row.ItemArray).ToArray();
    }

    [Fact]
    public void SavingGivesTheLampTablesWithTheChosenLamp()
    {
        var handler = Handler(Model(1, Lamp(3, "A", 1), Lamp(7, "B", 2)));

        FeatureData data = handler.GetFeatureData(true);

        // Index 1 picks lamp 7, so the selected table holds just that row, while the available
        // table keeps list order.
        Assert.Equal(new[] { new object[] { 7, "B", 2 } }, Rows(data, FeatureSet.LampSelection.SelectedLamp));
        Assert.Equal(new[] { new object[] { 3, "A", 1 }, new object[] { 7, "B", 2 } }, Rows(data, FeatureSet.LampSelection.AvailableLamps));
    }

    [Fact]
    public void SavingAnInvalidModelGivesNoItemsAndAnError()
    {
        var model = Model(-1, Lamp(3, "A", 1));
        // Validation turns index -1 into 0 but marks it invalid, and that blocks the save.
        model.ValidateModelDelegate(model);
        var handler = Handler(model);
        string error = null;
        handler.ErrorMessage += (message, exception) => error = message;

        Assert.False(handler.IsDataValidForSaving());
        Assert.Empty(handler.GetFeatureData(true).ItemData);
        Assert.NotNull(error);
    }

    [Fact]
    public void LoadingBuildsTheLampsAndFindsTheChosenOneByIdVersionAndType()
    {
        FeatureData data = Handler(Model(1, Lamp(5, "A", 1), Lamp(5, "B", 1), Lamp(8, "C", 2))).GetFeatureData(true);
        var live = Model(0, Lamp(9, "D", 1));

        // The two id-5 lamps differ only by type, so landing on index 1 shows that type decides
        // the match. The live model keeps its lamp 9.
        var loaded = (LampSelectionViewModelData)Handler(live).SetFeatureData(data, true, true);

        Assert.Equal(new[] { 5, 5, 8 }, loaded.SelectableLamps.Parameters.Select(lamp => lamp.Id.Value));
        Assert.Equal(1, loaded.SelectedLampIndex.Value);
        Assert.Equal(9, Assert.Single(live.SelectableLamps.Parameters).Id.Value);
    }

    [Theory]
    [InlineData(FeatureSet.LampSelection.SelectedLamp, false)]
    [InlineData(FeatureSet.LampSelection.AvailableLamps, true)]
    [InlineData(FeatureSet.LampSelection.SelectedLamp, true)]
    public void LoadingAMissingItemOrAnEmptyTableGivesNullAndAnError(string item, bool emptyTable)
    {
        var handler = Handler(Model(0, Lamp(5, "A", 1)));
        FeatureData data = handler.GetFeatureData(true);
        // The three cases are a removed SelectedLamp item, an emptied AvailableLamps table and an
        // emptied SelectedLamp table.
        if (emptyTable)
            data.ItemData[item].FeatureData.Rows.Clear();
        else
            data.ItemData.Remove(item);
        string error = null;
        handler.ErrorMessage += (message, exception) => error = message;

        Assert.Null(handler.SetFeatureData(data, true, true));
        Assert.NotNull(error);
    }
}
