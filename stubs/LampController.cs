// Stand-in for the lamp controller and its link, which cannot be had here. It is made from a
// small text file and answers the lamp scripts' requests from its own state, in the two memory
// layouts that the scripts' comments describe; the select command changes its selected lamp.
using System;
using System.Collections.Generic;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

internal class LampController : ICommunicationManager
{
    private const ushort WIDE_ID_MB = 51971;

    // Feature bank, and the command bank beside it.
    private static readonly Dictionary<ushort, ushort> CommandBanks = new Dictionary<ushort, ushort>
    {
        { WIDE_ID_MB, 51970 },
        { 0xC80D, 0xC802 },
    };

    private readonly List<int[]> _lamps = new List<int[]>();
    private readonly bool _wideIds;
    private int _nextLamp;

    /// <summary>
    /// Lines of the device file: "bank B", then "id version" for each lamp entry, and
    /// "selected id version"; a line starting with # is a comment.
    /// </summary>
    public LampController(IEnumerable<string> lines)
    {
        ushort featureBank = 0;
        foreach (string line in lines)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;

            if (words[0] == "bank")
                featureBank = Convert.ToUInt16(words[1], words[1].StartsWith("0x") ? 16 : 10);
            else if (words[0] == "selected")
                Select(int.Parse(words[1]), int.Parse(words[2]));
            else
                _lamps.Add(new[] { int.Parse(words[0]), int.Parse(words[1]) });
        }

        if (!CommandBanks.ContainsKey(featureBank))
            throw new FormatException($"bank {featureBank} is not a lamp controller's feature bank");

        _wideIds = featureBank == WIDE_ID_MB;
        Node = new NetworkNode(featureBank, CommandBanks[featureBank]);
    }

    public NetworkNode Node { get; }

    public int SelectedId { get; private set; }

    public int SelectedVersion { get; private set; }

    public void ReadMemoryBank(NetworkNode node, ushort memoryBank, byte address, int length, Action<CommunicationMessage> answer)
    {
        byte[] data = memoryBank == Node.MemoryBanks[0] ? Read(address) : null;
        bool answered = data != null && data.Length == length;
        answer(new CommunicationMessage { Data = answered ? data : new byte[length], Result = answered ? ReadWriteStatus.Success : ReadWriteStatus.Failed });
    }

    public void WriteCommandEntry(NetworkNode node, ushort memoryBank, byte command, byte[] data, Action<CommunicationMessage> answer)
    {
        // Select command: {version, id high, id low} on bank 51971, {version, id} on 0xC80D.
        bool accepted = memoryBank == Node.MemoryBanks[1] && command == (_wideIds ? 111 : 0x0A) && data.Length == (_wideIds ? 3 : 2);
        if (accepted)
            Select(_wideIds ? (data[1] << 8) + data[2] : data[1], data[0]);

        answer(new CommunicationMessage { Data = data, Result = accepted ? ReadWriteStatus.Success : ReadWriteStatus.Failed });
    }

    private void Select(int id, int version)
    {
        SelectedId = id;
        SelectedVersion = version;
    }

    /// <summary>
    /// The bytes at an address of the feature bank, or null where it answers nothing. Each read of
    /// the entry address gives the next lamp entry, round to the first after the last.
    /// </summary>
    private byte[] Read(byte address)
    {
        if (address == (_wideIds ? 31 : 7))
            return Entry(SelectedId, SelectedVersion);

        if (address == (_wideIds ? 34 : 9) && _lamps.Count > 0)
        {
            int[] lamp = _lamps[_nextLamp];
            _nextLamp = (_nextLamp + 1) % _lamps.Count;
            return Entry(lamp[0], lamp[1]);
        }

        if (!_wideIds && address == 6)
            return new[] { (byte)_lamps.Count };

        return null;
    }

    private byte[] Entry(int id, int version)
    {
        return _wideIds ? new[] { (byte)(id >> 8), (byte)id, (byte)version } : new[] { (byte)id, (byte)version };
    }
}
