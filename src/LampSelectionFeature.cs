/*
 * Reads lamp information from a networked device and writes a lamp choice back to it, keeping the
 * results in two DataTables in FeatureData. A scan of available lamps begins in a queued action
 * that empties the set of seen type/version strings, then reads the same 3-byte address in the
 * feature memory bank again and again. Each reply is decoded, named through the id-to-name table
 * and added as a row. The scan stops when a reply repeats a type/version already seen or when the
 * read does not succeed. Reading the selected lamp is a single 3-byte read, and a selection is
 * written as a 3-byte entry to the generic command bank.
 */
using System;
using System.Collections.Generic;
using Utility;
using CommLayer;
using CommLayerInterface;
using FeatureGenerics.ViewModel;
using NetworkLayout;
using FeatureGenerics.Scripts;
using System.Data;
using FeatureLampSelection;

/// <summary>
/// This is the main Implementation class for Lamp Selection Feature
/// </summary>
internal class LampSelectionFeature : LampSelectionFeatureBase
{
    private const ushort FEATURE_MB = 51971;
    private const byte LAMP_SELECTED_ADDR = 31;
    private const byte LAMP_TYPE_ADDR = 34;
    private const ushort GENERIC_CMD_MB = 51970;
    private const byte VALUES_CMD = 111;
    private const int EEPROM_TABLE = 8000;

    /// <summary>
    /// Maps a lamp id decoded from the device to its display name; ids found here are also the ones
    /// SelectLamp accepts, apart from 45.
    /// </summary>
    private readonly Dictionary<int, string> _lampTypes = new Dictionary<int, string>();
    /// <summary>
    /// Holds "type + separator + version" strings seen in the current scan, so a repeated reply
    /// ends the read loop; it is emptied at the start of each scan.
    /// </summary>
    private readonly List<string> _retrievedTypes = new List<string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LampSelectionFeature" /> class.
    /// </summary>
    /// <param name="commManager">The communication manager.</param>
    public LampSelectionFeature(ICommunicationManager commManager)
        : base(commManager)
    {
        // Dictionary.Add throws on a repeated key, so each id may appear only once; insertion
        // order has no effect on lookups.
        this._lampTypes.Add(0, Strings.LampSelection_LampName_1);

        this._lampTypes.Add(1, Strings.LampSelection_LampName_2);
        this._lampTypes.Add(2, Strings.LampSelection_LampName_3);
        this._lampTypes.Add(3, Strings.LampSelection_LampName_0);

        this._lampTypes.Add(4, Strings.LampSelection_LampName_4);
        this._lampTypes.Add(5, Strings.LampSelection_LampName_5);
        this._lampTypes.Add(6, Strings.LampSelection_LampName_6);

        this._lampTypes.Add(7, Strings.LampSelection_LampName_7);
        this._lampTypes.Add(8, Strings.LampSelection_LampName_8);
        this._lampTypes.Add(9, Strings.LampSelection_LampName_9);

        this._lampTypes.Add(10, Strings.LampSelection_LampName_10);
        this._lampTypes.Add(11, Strings.LampSelection_LampName_11);
        this._lampTypes.Add(12, Strings.LampSelection_LampName_12);

        this._lampTypes.Add(13, Strings.LampSelection_LampName_13);
        this._lampTypes.Add(14, Strings.LampSelection_LampName_14);
        this._lampTypes.Add(15, Strings.LampSelection_LampName_15);

        this._lampTypes.Add(16, Strings.LampSelection_LampName_16);
        this._lampTypes.Add(17, Strings.LampSelection_LampName_17);
        this._lampTypes.Add(18, Strings.LampSelection_LampName_18);

        this._lampTypes.Add(19, Strings.LampSelection_LampName_19);
        this._lampTypes.Add(20, Strings.LampSelection_LampName_20);
        this._lampTypes.Add(21, Strings.LampSelection_LampName_21);

        this._lampTypes.Add(22, Strings.LampSelection_LampName_22);
        this._lampTypes.Add(23, Strings.LampSelection_LampName_23);
        this._lampTypes.Add(24, Strings.LampSelection_LampName_24);

        this._lampTypes.Add(25, Strings.LampSelection_LampName_25);
        this._lampTypes.Add(26, Strings.LampSelection_LampName_26);
        this._lampTypes.Add(27, Strings.LampSelection_LampName_27);

        this._lampTypes.Add(28, Strings.LampSelection_LampName_28);
        this._lampTypes.Add(29, Strings.LampSelection_LampName_29);
        this._lampTypes.Add(30, Strings.LampSelection_LampName_30);

        this._lampTypes.Add(31, Strings.LampSelection_LampName_31);
        this._lampTypes.Add(32, Strings.LampSelection_LampName_32);
        this._lampTypes.Add(33, Strings.LampSelection_LampName_33);
        this._lampTypes.Add(43, Strings.LampSelection_LampName_43);

        this._lampTypes.Add(34, Strings.LampSelection_LampName_34);
        this._lampTypes.Add(35, Strings.LampSelection_LampName_35);
        this._lampTypes.Add(36, Strings.LampSelection_LampName_36);

        this._lampTypes.Add(37, Strings.LampSelection_LampName_37);
        this._lampTypes.Add(38, Strings.LampSelection_LampName_38);
        this._lampTypes.Add(39, Strings.LampSelection_LampName_39);

        this._lampTypes.Add(40, Strings.LampSelection_LampName_40);
        this._lampTypes.Add(41, Strings.LampSelection_LampName_41);
        this._lampTypes.Add(42, Strings.LampSelection_LampName_42);

        // Rows added by AddAvailableLamp must follow this column order: id, type name, version.
        DataTable dt = new DataTable(FeatureSet.LampSelection.AvailableLamps);
        dt.Columns.Add(Strings.LampSelectionColumn_ButtonId, typeof(int));
        dt.Columns.Add(Strings.LampSelectionColumn_LampTypeString, typeof(string));
        dt.Columns.Add(Strings.LampSelectionColumn_LampVersion, typeof(int));
        this.FeatureData.Add(FeatureSet.LampSelection.AvailableLamps, dt);

        // Rows added by AddSelectedLamp must follow this column order: id, version.
        DataTable selDt = new DataTable(FeatureSet.LampSelection.SelectedLamp);
        selDt.Columns.Add(Strings.LampSelectionColumn_ButtonId, typeof(int));
        selDt.Columns.Add(Strings.LampSelectionColumn_LampVersion, typeof(int));
        this.FeatureData.Add(FeatureSet.LampSelection.SelectedLamp, selDt);
    }

    public override List<ushort> UsedMemoryBanks()
    {
        // Lists only the feature bank that is read, not the generic command bank written by
        // SendLampSelection.
        return new List<ushort>() { FEATURE_MB };
    }

    internal override void GetLampsAvailable(NetworkNode node)
    {
        // The table is emptied right away, before the queued scan runs, so readers see no stale
        // rows while it is pending.
        this.FeatureData[FeatureSet.LampSelection.AvailableLamps].Clear();
        this.QueueAction(() => this.ClearRetrievedTypes(node), FeatureSet.LampSelection.AvailableLamps, ReadWriteStatus.Read, node);
    }

    internal override void RefreshSelectedLamp(NetworkNode node)
    {
        this.FeatureData[FeatureSet.LampSelection.SelectedLamp].Clear();
        this.QueueAction(() => this.ReadSelectedLampBank(node), FeatureSet.LampSelection.SelectedLamp, ReadWriteStatus.Read, node);
    }

    internal override void SelectLamp(int selectedLampId, int selectedLampVersion, NetworkNode node)
    {
        // Ids missing from _lampTypes are rejected with an ArgumentException, except 45, which is
        // let through.
        if (!this._lampTypes.ContainsKey(selectedLampId) && selectedLampId != 45)
        {
            throw new ArgumentException(Strings.WarningText);
        }

        // The stored selection is dropped before the write, so it holds nothing until
        // RefreshSelectedLamp reads it again.
        this.FeatureData[FeatureSet.LampSelection.SelectedLamp].Clear();
        this.QueueAction(() => this.SendLampSelection(selectedLampId, selectedLampVersion, node), FeatureSet.LampSelection.SelectedLamp, ReadWriteStatus.Write, node);
    }

    protected override void AddAvailableLamp(int lampNumber, string lampType, int lampVersion)
    {
        this.FeatureData[FeatureSet.LampSelection.AvailableLamps].Rows.Add(lampNumber, lampType, lampVersion);
    }

    protected override void AddSelectedLamp(int selectedLampId, int selectedLampVersion)
    {
        this.FeatureData[FeatureSet.LampSelection.SelectedLamp].Rows.Add(selectedLampId, selectedLampVersion);
    }

    protected override void ClearRetrievedTypes(NetworkNode node)
    {
        // The seen-set must be emptied before the first read; otherwise the first reply would
        // match an earlier scan and end the loop at once.
        this._retrievedTypes.Clear();
        this.ReadLampsFromDevice(node);
    }

    protected override void ReadSelectedLampBank(NetworkNode node)
    {
        this.ReadMemoryBank(FEATURE_MB, LAMP_SELECTED_ADDR, 3, this.ProcessSelectedLamp, node);
    }

    protected override void SendLampSelection(int lampId, int lampVersion, NetworkNode node)
    {
        // The layout is version in byte 0 and the id big-endian in bytes 1–2; e.g. id 300
        // (0x012C), version 2 gives {2, 1, 44}. Convert.ToByte throws OverflowException for a
        // version outside 0–255.
        byte[] data = new byte[3];
        data[1] = Convert.ToByte(lampId >> 8 & 0xFF);
        data[2] = Convert.ToByte(lampId & 0xFF);
        data[0] = Convert.ToByte(lampVersion);
        this.WriteCommandEntry(GENERIC_CMD_MB, VALUES_CMD, data, node, true);
    }

    /// <summary>
    /// Reads the lamp type attribute.
    /// </summary>
    /// <param name="node">Network node in which command is to be sent</param>
    private void ReadLampsFromDevice(NetworkNode node)
    {
        // The lambda carries the node along, so ProcessLampType can start the next read on the
        // same device.
        this.ReadMemoryBank(FEATURE_MB, LAMP_TYPE_ADDR, 3, message => this.ProcessLampType(message, node), node);
    }

    /// <summary>
    /// Processes the selected lamp.
    /// </summary>
    /// <param name="message">The message.</param>
    private void ProcessSelectedLamp(CommunicationMessage message)
    {
        // The reply is the id big-endian in bytes 0–1, then the version in byte 2; e.g. {1, 44, 2}
        // gives id 300, version 2.
        int lampId = (message.Data[0] << 8) + message.Data[1];
        int lampVersion = message.Data[2];

        this.AddSelectedLamp(lampId, lampVersion);
    }

    /// <summary>
    /// Processes the lamp type and reads the next one.
    ///     Index 0 and 1: Lamp Type
    ///     Index 2: Lamp Version
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="node">Network node in which command is to be sent</param>
    private void ProcessLampType(CommunicationMessage message, NetworkNode node)
    {
        int lampId = (message.Data[0] << 8) + message.Data[1],
            lampVersion = message.Data[2];
        // Ids missing from the table get the default type name, so two unknown ids with the same
        // version produce the same key and end the scan.
        string lampType = this._lampTypes.ContainsKey(lampId) ? this._lampTypes[lampId] : Strings.LampSelection_DefaultLampType;
        // Recursion happens only inside this block, so a duplicate key or an unsuccessful result
        // ends the scan.
        if (!this._retrievedTypes.Contains(lampType + Strings.LampSelection_VersionSeparator + lampVersion) && (message.Result == ReadWriteStatus.Success))
        {
            // A reply with id 0 adds no row and no seen-entry, but the loop still moves on to the
            // next read.
            if (lampId != 0)
            {
                this.AddAvailableLamp(
                    lampId,
                    lampType,
                    lampVersion);

                this._retrievedTypes.Add(lampType + Strings.LampSelection_VersionSeparator + lampVersion);
            }

            // The next reply comes from another read of the same address; only the duplicate check
            // ends the chain.
            this.ReadLampsFromDevice(node);
        }
    }
}
