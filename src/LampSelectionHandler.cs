/*
 * Moves lamp-selection data between a view model, saved feature data and a device script.
 * GetFeatureData packs the model into two tables, one holding the selected lamp and one holding
 * all selectable lamps, and SetFeatureData rebuilds a cloned model from such tables. On the device
 * side, ReadConfiguration requests the available lamps before the selected lamp, and each reply
 * comes back through HandleFeatureDataReceived, which fills TempModel. The selected lamp is stored
 * as an index into the list that the available-lamps handler built, so that list has to be filled
 * first. While saving, the lamp chosen in Model is looked up in a freshly read list and written
 * back to the device.
 */
using System;
using System.Linq;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using FeatureLampSelection;
using System.Data;
using Utility;

internal class LampSelectionHandler : FeatureDataHandlerBase, IFileDataHandler
{
    /// <summary>
    /// Model is read when building saved data and when saving to the device, while TempModel is
    /// filled from data received from the device.
    /// </summary>
    private new LampSelectionViewModelData Model => (LampSelectionViewModelData)base.Model;

    private new LampSelectionViewModelData TempModel => (LampSelectionViewModelData)base.TempModel;

    public LampSelectionHandler(LampSelectionViewModel model, IFeatures feature) : base(model, feature)
    {

    }

    /// <summary>
    /// Saving depends only on the model's own validity flag; nothing else is checked here.
    /// </summary>
    public bool IsDataValidForSaving()
    {
        return base.Model.IsValid;
    }

    public FeatureData GetFeatureData(bool allowSaving)
    {
        FeatureData featureData = new FeatureData(base.FeatureId, base.Model.FeatureIdExtension, base.Model.FeatureVersion);
        // An invalid model raises an error message and returns a FeatureData with no item entries,
        // not null.
        if (!base.Model.IsValid)
        {
            base.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_FeatureDataIsInvalid, base.FeatureId), null);
            return featureData;
        }

        // Both tables share the ID, Type and Version schema, so SetFeatureData reads either one
        // with the same column names.
        var lampTable = new DataTable();
        lampTable.Columns.Add("ID", typeof(int));
        lampTable.Columns.Add("Type", typeof(string));
        lampTable.Columns.Add("Version", typeof(int));

        var activeLampTable = new DataTable();
        activeLampTable.Columns.Add("ID", typeof(int));
        activeLampTable.Columns.Add("Type", typeof(string));
        activeLampTable.Columns.Add("Version", typeof(int));

        // SelectedLampIndex.Value is used directly as a list index, so it has to lie between 0 and
        // count minus 1 here.
        var currentLamp = Model.SelectableLamps.Parameters[Model.SelectedLampIndex.Value];
        activeLampTable.Rows.Add(currentLamp.Id.Value, currentLamp.Type, currentLamp.Version.Value);

        // Every selectable lamp is written in list order, the selected one included.
        foreach (var lamp in Model.SelectableLamps.Parameters)
        {
            lampTable.Rows.Add(lamp.Id.Value, lamp.Type, lamp.Version.Value);
        }

        var selectedLampItemData = new FeatureItemData()
        {
            ItemName = FeatureSet.LampSelection.SelectedLamp,
            FeatureData = activeLampTable
        };

        var availableLampsItemData = new FeatureItemData()
        {
            ItemName = FeatureSet.LampSelection.AvailableLamps,
            FeatureData = lampTable
        };

        // The item names used as keys are the same two keys that SetFeatureData checks for when
        // loading.
        featureData.ItemData.Add(selectedLampItemData.ItemName, selectedLampItemData);
        featureData.ItemData.Add(availableLampsItemData.ItemName, availableLampsItemData);
        return featureData;
    }

    /// <summary>
    /// Works on a clone, so the live model stays unchanged unless the caller takes the returned
    /// model. A missing item or an empty table raises an error message and returns null.
    /// </summary>
    public FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration)
    {
        if (!data.ItemData.ContainsKey(FeatureSet.LampSelection.SelectedLamp) || !data.ItemData.ContainsKey(FeatureSet.LampSelection.AvailableLamps))
        {
            base.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, base.FeatureId), null);
            return null;
        }

        var copiedModel = (LampSelectionViewModelData)base.Model.Clone();
        var availableLampsItemData = data.ItemData[FeatureSet.LampSelection.AvailableLamps];
        FeatureItemData selectedLampItemData;
        // An empty lamp list is rejected because there would be nothing to select.
        if (availableLampsItemData.FeatureData.Rows.Count == 0)
        {
            base.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, base.FeatureId), null);
            return null;
        }

        var availableLampsTable = availableLampsItemData.FeatureData;
        selectedLampItemData = data.ItemData[FeatureSet.LampSelection.SelectedLamp];
        if (selectedLampItemData.FeatureData.Rows.Count == 0)
        {
            base.InvokeErrorMessage(string.Format(FeatureGenericStrings.DataHandler_Error_LoadedDataIsNotValid, base.FeatureId), null);
            return null;
        }

        // Read all the available lamps
        copiedModel.SelectableLamps.Parameters.Clear();
        foreach (DataRow row in availableLampsTable.Rows)
        {
            var lamp = new LampSelection();
            lamp.Id.Value = (int)row["ID"];
            lamp.Type = (string)row["Type"];
            lamp.Version.Value = (int)row["Version"];
            copiedModel.SelectableLamps.Parameters.Add(lamp);
        }
        // Max bounds the selection index, so three rows give a Max of 2.
        copiedModel.SelectedLampIndex.Max = availableLampsTable.Rows.Count - 1;

        // Figure out which lamp is selected
        var selectedLampId = (int)selectedLampItemData.FeatureData.Rows[0]["ID"];
        // Only the first row of the selected-lamp table is read, and any further rows are ignored.
        var selectedLampVersion = (int)selectedLampItemData.FeatureData.Rows[0]["Version"];
        var selectedLampType = (string)selectedLampItemData.FeatureData.Rows[0]["Type"];

        // Select the preferred lamp
        copiedModel.SelectedLampIndex.Value = copiedModel.SelectableLamps.Parameters
            .FindIndex(lamp =>
            {
                // A lamp matches only if its ID, Version and Type all agree. FindIndex gives -1
                // when nothing matches, and that value is stored unchanged.
                return (
                    (lamp.Id.Value == selectedLampId) && 
                    (lamp.Version.Value == selectedLampVersion) &&
                    (lamp.Type == selectedLampType)
                );
            });

        return copiedModel;
    }

    public override void ReadConfiguration()
    {
        var lampScript = (LampSelectionFeatureBase)Script;
        // The available lamps are requested first, because the selected-lamp reply is resolved
        // against the list they produce.
        base.ExecuteReadWriteFunction(() => lampScript.GetLampsAvailable(ReadNode), FeatureSet.LampSelection.AvailableLamps);
        base.ExecuteReadWriteFunction(() => lampScript.RefreshSelectedLamp(ReadNode), FeatureSet.LampSelection.SelectedLamp);
    }

    public override void WriteConfiguration()
    {
        var lampScript = (LampSelectionFeatureBase)Script;
        // Only the lamp list is reread here. The write itself happens in HandleFeatureDataReceived
        // once that list arrives while State is Saving.
        base.ExecuteReadWriteFunction(() => lampScript.GetLampsAvailable(ReadNode), FeatureSet.LampSelection.AvailableLamps);
    }

    public override void HandleFeatureDataReceived(string featureName)
    {
        DataTable table = Script.GetData(featureName);
        switch (featureName)
        {
            case FeatureSet.LampSelection.AvailableLamps:
                HandleAvailableLampsData(table);
                // In the saving state, a lamp-list reply triggers the write. If the model's lamp
                // cannot be located in the new list, the action is marked failed with the tooltip
                // text instead.
                if (base.State == FeatureStates.Saving)
                {
                    if (FindCurrentLampOnDevice())
                        WriteLampData();
                    else
                        base.SetActionResultStatus(false, Strings.TooltipText);
                }
                break;
            case FeatureSet.LampSelection.SelectedLamp:
                HandleSelectedLampData(table);
                break;
        }
    }

    private void HandleAvailableLampsData(DataTable data)
    {
        // Sorting the default view and copying it to a new table gives rows in ascending ID order
        // without reordering the received table.
        data.DefaultView.Sort = "ID";
        DataTable sortedAvailableLampsTable = data.DefaultView.ToTable();

        TempModel.SelectableLamps.Parameters.Clear();
        foreach (DataRow row in sortedAvailableLampsTable.Rows)
        {
            LampSelection lamp = new LampSelection();
            lamp.Id.Value = (int)row["ID"];
            lamp.Type = (string)row["Type"];
            lamp.Version.Value = (int)row["Version"];
            // mergedType labels one entry that stands for several versions of a type: the type
            // name followed by the prompt text.
            string mergedType = $"{lamp.Type} {Strings.PromptText}";
            
            // Rows arrive sorted by ID, and the first row seen for a type is added as is. A later
            // row with the same type and the same version is dropped; a merged entry still
            // counts as its type.
            if(TempModel.SelectableLamps.Parameters.All(lp => lp.Type != lamp.Type && lp.Type != mergedType))
            {
                TempModel.SelectableLamps.Parameters.Add(lamp);
            }
            else
            {
                // When versions differ, the higher version survives, relabelled as merged, and the
                // other is dropped. For example, rows (ID 1, "A", v1) then (ID 2, "A", v2): the
                // first row is added as "A". The second row removes it and is added as "A" plus
                // the prompt. Because the survivor is removed and added again, it moves to the end
                // of the list.
                var existingLamp = TempModel.SelectableLamps.Parameters.Single(lp => lp.Type == lamp.Type || lp.Type == mergedType);
                if (existingLamp.Version.Value != lamp.Version.Value)
                {
                    TempModel.SelectableLamps.Parameters.Remove(existingLamp);
                    if (existingLamp.Version.Value > lamp.Version.Value)
                    {
                        existingLamp.Type = mergedType;
                        TempModel.SelectableLamps.Parameters.Add(existingLamp);
                    }
                    else
                    {
                        lamp.Type = mergedType;
                        TempModel.SelectableLamps.Parameters.Add(lamp);
                    }
                }
            }
        }
    }

    private void HandleSelectedLampData(DataTable data)
    {
        // Only the first row is read. Type is not compared, so an entry relabelled with the merged
        // name still matches on ID and Version.
        var lampNumber = (int)data.Rows[0]["ID"];
        var version = (int)data.Rows[0]["Version"];
        TempModel.SelectedLampIndex.Value = TempModel.SelectableLamps.Parameters.FindIndex(l =>
        {
            return (l.Id.Value == lampNumber) && (l.Version.Value == version);
        });
    }

    private bool FindCurrentLampOnDevice()
    {
        var currentSelectedLamp = Model.SelectableLamps.Parameters[Model.SelectedLampIndex.Value];
        // The first pass looks for an exact ID and Version match in the device list, and points
        // TempModel's index at it when found.
        if (TempModel.SelectableLamps.Parameters.Any(l => l.Id.Value == currentSelectedLamp.Id.Value && l.Version.Value == currentSelectedLamp.Version.Value))
        {
            TempModel.SelectedLampIndex.Value = TempModel.SelectableLamps.Parameters.FindIndex(l =>
            {
                return (l.Id.Value == currentSelectedLamp.Id.Value && l.Version.Value == currentSelectedLamp.Version.Value);
            });
            return true;
        }

        //Type change
        var newLamp = TempModel.SelectableLamps.Parameters.FirstOrDefault(l => l.Id.Value == currentSelectedLamp.Id.Value);
        if (newLamp != null)
        {
            currentSelectedLamp.Version.Value = newLamp.Version.Value;
        }
        else
        {
            // No device entry with this ID, so the caller reports failure instead of writing.
            return false;
        }
        
        TempModel.SelectedLampIndex.Value = TempModel.SelectableLamps.Parameters.FindIndex(l =>
        {
            return (l.Id.Value == currentSelectedLamp.Id.Value && l.Version.Value == currentSelectedLamp.Version.Value);
        });
            
        return true;
    }

    private void WriteLampData()
    {
        var lampScript = (LampSelectionFeatureBase)Script;
        // Uses the index set by FindCurrentLampOnDevice. That index can be -1 if no entry matched
        // after the version change.
        var selectedLamp = TempModel.SelectableLamps.Parameters[TempModel.SelectedLampIndex.Value];
        // Sends the chosen ID and version to the device through the script's SelectLamp under the
        // selected-lamp item name.
        ExecuteReadWriteFunction(() => lampScript.SelectLamp(selectedLamp.Id.Value, selectedLamp.Version.Value, WriteNode), FeatureSet.LampSelection.SelectedLamp);
    }
}
