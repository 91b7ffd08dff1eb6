/*
 * Runs the lamp selection feature against a device built from a file's lines. Open picks the first
 * lamp script whose memory banks the device's node has, and the handler's events print each
 * result. Standard input then drives the model one line at a time: read and write go through the
 * handler, select edits the model directly, and save and load move the handler's tables to and
 * from XML. An exception from one command is printed, and the loop goes on.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using CommLayerInterface;
using FeatureGenerics;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using FeatureLampSelection;
using NetworkLayout;

/// <summary>
/// The start: loads the lamp selection feature on a device and runs its jobs, one command a line
/// from standard input.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Returns 2 for a wrong argument count, 1 when the device file cannot be used or no script
    /// fits its node, and 0 once standard input ends.
    /// </summary>
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project src -- stubs/<device file>");
            return 2;
        }

        LampController device;
        try
        {
            device = new LampController(File.ReadAllLines(args[0]));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("cannot use the device file: " + e.Message);
            return 1;
        }

        LampSelectionViewModel model = new LampSelectionViewModel("LampSelection", "Lamp Selection");
        LampSelectionHandler handler = Open(device, device.Node, model);
        if (handler == null)
        {
            Console.Error.WriteLine("no lamp script uses the memory banks of this device");
            return 1;
        }

        // The model as it was when the last read began; the read's finish handler compares it with
        // the model after the device values were copied in.
        FeatureViewModel before = null;
        handler.ErrorMessage += (message, exception) => Console.WriteLine("error: " + message);
        handler.OperationFinished += (state, succeeded, message) =>
        {
            if (!succeeded)
            {
                // For a failed write the message is the feature name that the handler recorded;
                // only the first failure of an operation is kept.
                Console.WriteLine((state == FeatureStates.Reading ? "read" : "write") + " failed: " + message);
            }
            else if (state == FeatureStates.Saving)
            {
                Console.WriteLine("write done");
            }
            else
            {
                Console.WriteLine(before.EqualsViewModelFromDevice(model, true, true) ? "the device matched the model" : "the device did not match the model");
                Show(model);
            }
        };

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces give no empty words, so "select   2" yields two words, and a line of
            // only spaces is skipped without being echoed.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;

            Console.WriteLine("> " + line);
            try
            {
                // A command without its argument throws at words[1], and a non-number throws in
                // int.Parse; both end in the catch below.
                switch (words[0])
                {
                    case "read":
                        // The clone is taken before Read because the handler may raise
                        // OperationFinished inside the Read call when answers come at once.
                        before = (FeatureViewModel)model.Clone();
                        handler.Read();
                        break;
                    case "select":
                        Select(model, int.Parse(words[1]));
                        break;
                    case "write":
                        handler.Write();
                        break;
                    case "save":
                        Save(handler, words[1]);
                        break;
                    case "load":
                        Load(handler, model, words[1]);
                        break;
                    default:
                        Console.WriteLine("commands: read, select N, write, save FILE, load FILE");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        return 0;
    }

    /// <summary>
    /// Joins the lamp script whose memory banks the node has, its feature and the data handler.
    /// </summary>
    internal static LampSelectionHandler Open(ICommunicationManager device, NetworkNode node, LampSelectionViewModel model)
    {
        // Scripts are tried in order, and the first whose every used bank is in the node's list
        // wins: a script using banks 1 and 2 matches a node with 1, 2 and 3, but not a node with
        // only 1.
        FeatureScript script = new FeatureScript[] { new LampSelectionFeature(device), new LampSelectionFeature2(device) }
            .FirstOrDefault(lampScript => lampScript.UsedMemoryBanks().All(node.MemoryBanks.Contains));
        return script == null ? null : new LampSelectionHandler(model, new LampFeature(script, node));
    }

    /// <summary>
    /// Picks a listed lamp, or -1 for none, as a list box offers.
    /// </summary>
    private static void Select(LampSelectionViewModel model, int index)
    {
        // Accepts -1 up to Count - 1; with three lamps listed, 3 is refused and -1 clears the
        // selection.
        if (index < -1 || index >= model.SelectableLamps.Parameters.Count)
        {
            Console.WriteLine($"no lamp {index} is listed");
            return;
        }

        model.SelectedLampIndex.Value = index;
        model.ValidateModelDelegate(model);
        Show(model);
    }

    private static void Save(LampSelectionHandler handler, string file)
    {
        if (!handler.IsDataValidForSaving())
        {
            Console.WriteLine("save refused: the model is not valid");
            return;
        }

        FeatureData data = handler.GetFeatureData(true);
        DataSet tables = new DataSet(data.FeatureId);
        foreach (FeatureItemData item in data.ItemData.Values)
        {
            // Each table is renamed to its item name because Load keys the items by table name.
            item.FeatureData.TableName = item.ItemName;
            tables.Tables.Add(item.FeatureData);
        }

        // The schema is written inline so that ReadXml can rebuild the tables with their column
        // types.
        tables.WriteXml(file, XmlWriteMode.WriteSchema);
        Console.WriteLine("saved " + file);
    }

    private static void Load(LampSelectionHandler handler, LampSelectionViewModel model, string file)
    {
        DataSet tables = new DataSet();
        tables.ReadXml(file);
        // The feature id, extension and version come from the current model, not from the file.
        FeatureData data = new FeatureData(model.FeatureId, model.FeatureIdExtension, model.FeatureVersion);
        foreach (DataTable table in tables.Tables)
            data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });

        FeatureViewModel loaded = handler.SetFeatureData(data, true, true);
        if (loaded == null)
        {
            Console.WriteLine("load refused");
            return;
        }

        // The model is copied and then corrected, the same order the handler uses after a
        // successful read.
        model.Copy(loaded);
        model.CorrectModelDelegate(model);
        Show(model);
    }

    private static void Show(LampSelectionViewModelData model)
    {
        for (int i = 0; i < model.SelectableLamps.Parameters.Count; i++)
        {
            LampSelection lamp = model.SelectableLamps.Parameters[i];
            Console.WriteLine($"{i}: {lamp.Id.Value} {lamp.Type} {lamp.Version.Value}");
        }

        Console.WriteLine($"selected {model.SelectedLampIndex.Value}, " + (model.IsValid ? "valid" : "not valid"));
    }
}

/// <summary>
/// The lamp selection feature on one device node.
/// </summary>
internal class LampFeature : IFeatures
{
    public LampFeature(FeatureScript script, NetworkNode node)
    {
        Script = script;
        ReadNode = node;
        WriteNode = node;
    }

    public FeatureScript Script { get; }

    public NetworkNode ReadNode { get; }

    public NetworkNode WriteNode { get; }
}
