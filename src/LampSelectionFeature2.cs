/*
 * Talks to a network node's lamp-selection memory bank and puts the results into two DataTables:
 * one of available lamps with index, type and version, and one of the selected lamp with index and
 * version. Each public action clears its table and then queues the device work. For available
 * lamps, a one-byte count is read first, then two-byte lamp entries are read one after another,
 * with each id mapped to a name. Selecting a lamp checks the id against the name table and writes
 * the id and version as a reversed two-byte command.
 */
using CommLayer;
using CommLayerInterface;
using FeatureLampSelection;
using Utility;
using FeatureGenerics.ViewModel;
using FeatureGenerics.Validator;
using NetworkLayout;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

internal class LampSelectionFeature2 : LampSelectionFeatureBase
{
    #region Constants

    // Feature Memory Bank
    private const UInt16 FEATURE_MB = 0xc80D;

    // Feature Memory Bank Addresses
    private const Byte LAMP_SELECTED_ADDR = 0x07;
    /// <summary>
    /// Each lamp entry is read from this address as two bytes, id then version.
    /// </summary>
    private const Byte LAMP_TYPE_ADDR = 0x09;
    /// <summary>
    /// A single-byte count of lamp entries, read before any entries.
    /// </summary>
    private const Byte NUMBER_OF_LAMP_TABLES_ADDR = 0x06;
    
    // Command MB and IDs
    private const UInt16 GENERIC_CMD_MB = 0xc802;
    /// <summary>
    /// Command id sent with GENERIC_CMD_MB when a lamp is selected.
    /// </summary>
    private const Byte VALUES_CMD = 0x0a;
    

    #endregion

    #region Fields
    /// <summary>
    /// Set from the device count and decremented by ReadLampsFromDevice as each entry is read.
    /// </summary>
    int _numberOfLampTables;          

    /// <summary>
    /// Maps a lamp id byte to its display name, with keys 0 to 18. SelectLamp rejects ids missing
    /// here, and ids read from the device that are missing show Strings.LampTypeUnknown.
    /// </summary>
    readonly Dictionary<int, string> _lampTypes = new Dictionary<int, string>()
    {
        {0, "Warm White LED"},
        {1, "Cool White LED"},
        {2, "Green LED"},
        {3, "Royal Blue LED"},
        {4, "Blue/Amber"},
        {5, "RGB"},
        {6, "Color Temperature"},
        {7, "Outdoor Blue/Amber IP67"},
        {8, "Outdoor Blue/White IP67"},
        {9, "Outdoor Color Temp IP67"},
        {10, "Outdoor Blue/Amber 2C IP67"},
        {11, "Outdoor Blue/Amber 24W IP67"},
        {12, "Outdoor Blue/Amber 48W IP67"},
        {13, "Driver Blue/Amber 20W 700mA"},
        {14, "Driver Blue/Amber 10W 350mA"},
        {15, "Driver Neutral White 350mA"},
        {16, "Driver Neutral White 700mA"},
        {17, "Driver Blue/Amber 30W 1050mA"},
        {18, "Driver Blue/Amber 20W 700mA Gen6"},
    };
    #endregion    

    /// <summary>
    /// The column order of each table must match the positional arguments in AddAvailableLamp and
    /// AddSelectedLamp.
    /// </summary>
    public LampSelectionFeature2(ICommunicationManager commManager) : base(commManager)
    {
        DataTable lampDataTableAvailable = new DataTable(
            FeatureSet.GenericLampSelection.AvailableLamps);

        lampDataTableAvailable.Columns.Add(Strings.LampIndex, typeof(int));
        lampDataTableAvailable.Columns.Add(Strings.LampType, typeof(string));
        lampDataTableAvailable.Columns.Add(Strings.LampVersion, typeof(int));
                    
        FeatureData.Add(FeatureSet.GenericLampSelection.AvailableLamps, lampDataTableAvailable);

        DataTable lampDataTableSelected = new DataTable(
            FeatureSet.GenericLampSelection.SelectedLamp);

        lampDataTableSelected.Columns.Add(Strings.LampIndex, typeof(int));
        lampDataTableSelected.Columns.Add(Strings.LampVersion, typeof(int));

        FeatureData.Add(FeatureSet.GenericLampSelection.SelectedLamp, lampDataTableSelected);
    }

    public override List<UInt16> UsedMemoryBanks()
    {
        // Only the feature bank is reported; the command bank written in SendLampSelection is not
        // listed.
        return new List<UInt16> { FEATURE_MB };
    }

    internal override void GetLampsAvailable(NetworkNode node)
    {
        // The table is cleared immediately, while the read runs later in the queued action.
        FeatureData[FeatureSet.GenericLampSelection.AvailableLamps].Clear();

        QueueAction(() => ClearRetrievedTypes(node), FeatureSet.GenericLampSelection.AvailableLamps,
            ReadWriteStatus.Read, node);
    }

    internal override void RefreshSelectedLamp(NetworkNode node)
    {
        FeatureData[FeatureSet.GenericLampSelection.SelectedLamp].Clear();

        QueueAction(() => ReadSelectedLampBank(node), FeatureSet.GenericLampSelection.SelectedLamp,
            ReadWriteStatus.Read, node);
    }

    internal override void SelectLamp(int selectedLampId, int selectedLampVersion, NetworkNode node)
    {
        // The exception is thrown before anything is cleared or queued. The version is not checked
        // here.
        if(!_lampTypes.ContainsKey(selectedLampId)) throw new ArgumentException(Strings.WarningText);

        FeatureData[FeatureSet.GenericLampSelection.SelectedLamp].Clear();

        QueueAction(() => SendLampSelection(selectedLampId, selectedLampVersion, node), FeatureSet.GenericLampSelection.SelectedLamp, ReadWriteStatus.Write,
            node);
    }

    protected override void AddAvailableLamp(int lampNumber, string lampType, int lampVersion)
    {
        // Arguments are positional and follow the column order index, type, version.
        FeatureData[FeatureSet.GenericLampSelection.AvailableLamps].Rows.Add(lampNumber, lampType, lampVersion);
    }

    protected override void AddSelectedLamp(int selectedLampId, int selectedLampVersion)
    {
        FeatureData[FeatureSet.GenericLampSelection.SelectedLamp].Rows.Add(selectedLampId, selectedLampVersion);
    }

    #region Read Actions
                 
    protected override void ClearRetrievedTypes(NetworkNode node)
    {          
        ReadMemoryBank(FEATURE_MB, NUMBER_OF_LAMP_TABLES_ADDR, 1, (message) =>
        {
            // On failure the cleared table stays empty.
            if (message.Result != ReadWriteStatus.Success) return;

            // The count comes from one byte, so it ranges from 0 to 255, and a count of 0 starts
            // no entry reads.
            _numberOfLampTables = message.Data[0];
            if (_numberOfLampTables > 0)
                ReadLampsFromDevice(node);

        }, node);
    }                        

    protected override void ReadSelectedLampBank(NetworkNode node)
    {            
        // Adds one row to the selected table, id from byte 0 and version from byte 1.
        ReadMemoryBank(FEATURE_MB, LAMP_SELECTED_ADDR, 2, 
            (message) =>
            {
                int lampId = message.Data[0];
                int lampVersion = message.Data[1];
                AddSelectedLamp(lampId, lampVersion);
            } 
            , node);
    }


    /// <summary>
    /// Reads one lamp entry per call and chains the next read from the callback, so reads stay
    /// sequential; with a count of N this adds N rows, e.g. a count of 2 yields two rows.
    /// </summary>
    void ReadLampsFromDevice(NetworkNode node)
    {
        // Every call in the chain reads the same address.
        ReadMemoryBank(FEATURE_MB, LAMP_TYPE_ADDR, 2, 
            (message) =>
            {
                int lampId = message.Data[0];
                string lampType = _lampTypes.ContainsKey(lampId) ? _lampTypes[lampId] : Strings.LampTypeUnknown;
                int lampVersion = message.Data[1];

                // A failed read ends the chain and keeps only the rows added so far.
                if (message.Result != ReadWriteStatus.Success) return;

                AddAvailableLamp(lampId, lampType, lampVersion);

                // The counter is shared instance state, so a second GetLampsAvailable started
                // before this chain ends would alter how many rows are read.
                if (_numberOfLampTables > 1)
                {
                    // With a count of 3 the counter goes 3 → 2 → 1, and the chain stops once it
                    // reaches 1, so it ends at 1 rather than 0.
                    _numberOfLampTables -= 1;
                    ReadLampsFromDevice(node);
                }
            }
            ,node);
    }
    #endregion

    #region Write Actions

    protected override void SendLampSelection(int selectedLampId, int selectedLampVersion, NetworkNode node)
    {            
        byte[] cmd = new byte[2];
        // Convert.ToByte throws for values outside 0 to 255. The id is already limited to 0 to 18,
        // but the version is not.
        cmd[0] = Convert.ToByte(selectedLampId);
        cmd[1] = Convert.ToByte(selectedLampVersion);

        // After reversing, cmd[0] holds the version and cmd[1] holds the id.
        Array.Reverse(cmd);

        WriteCommandEntry(GENERIC_CMD_MB, VALUES_CMD, cmd, node, true);                        
    }
    #endregion        
}
