/*
 * Drives the lamp selection handler end to end against a LampController built from device-file
 * lines, whose bank picks the 51971 or 0xC80D layout. Each test opens a handler through
 * Program.Open, runs Read or Write, and then checks the model, the controller's selection and a
 * log of finish and error events. Later holds the device's answers until a test releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using FeatureGenerics.DataHandler;
using FeatureLampSelection;
using NetworkLayout;
using Utility;
using Xunit;
using static Lamps;

public class DeviceTests
{
    /// <summary>
    /// Holds the device's answers until <see cref="Answer" />, and can fail its writes.
    /// </summary>
    private class Later : ICommunicationManager
    {
        private readonly ICommunicationManager _device;
        private readonly Queue<Action> _answers = new Queue<Action>();

        public Later(ICommunicationManager device) => _device = device;

        /// <summary>
        /// Checked when an answer is released, not when the write is sent, so setting it after
        /// Write but before Answer still fails that write.
        /// </summary>
        public bool FailWrites { get; set; }

        /// <summary>
        /// The device answers at once, but the answer waits in the queue as a closure until Answer
        /// runs it.
        /// </summary>
        public void ReadMemoryBank(NetworkNode node, ushort memoryBank, byte address, int length, Action<CommunicationMessage> answer)
            => _device.ReadMemoryBank(node, memoryBank, address, length, message => _answers.Enqueue(() => answer(message)));

        public void WriteCommandEntry(NetworkNode node, ushort memoryBank, byte command, byte[] data, Action<CommunicationMessage> answer)
            => _device.WriteCommandEntry(node, memoryBank, command, data, message => _answers.Enqueue(() =>
            {
                if (FailWrites)
                    message.Result = ReadWriteStatus.Failed;
                answer(message);
            }));

        /// <summary>
        /// Releases answers in arrival order. The count is rechecked on each turn, so a request
        /// sent from a callback is answered in the same call, and one call runs a read or write to
        /// its end.
        /// </summary>
        public void Answer()
        {
            while (_answers.Count > 0)
                _answers.Dequeue()();
        }
    }

    private static (LampSelectionHandler Handler, LampSelectionViewModel Model, LampController Device, List<string> Log) Open(params string[] lines)
    {
        var device = new LampController(lines);
        var model = new LampSelectionViewModel("LampSelection", "Lamp Selection");
        return Open(device, device, model);
    }

    private static (LampSelectionHandler, LampSelectionViewModel, LampController, List<string>) Open(ICommunicationManager link, LampController device, LampSelectionViewModel model)
    {
        LampSelectionHandler handler = Program.Open(link, device.Node, model);
        var log = new List<string>();
        // Finish events are logged as state, done or failed, then message, so a read with an empty
        // message gives "Reading done ".
        handler.OperationFinished += (state, succeeded, message) => log.Add($"{state} {(succeeded ? "done" : "failed")} {message}");
        handler.ErrorMessage += (message, exception) => log.Add("error " + message);
        return (handler, model, device, log);
    }

    private static string Lamps(LampSelectionViewModelData model)
    {
        return string.Join(", ", model.SelectableLamps.Parameters.Select(lamp => $"{lamp.Id.Value} {lamp.Type} {lamp.Version.Value}"));
    }

    [Fact]
    public void ReadingBank51971ListsTheLampsByIdOnePerTypeAndTheSelectedOne()
    {
        // Lamp 5 appears twice, but the expected list holds it once, with the later entry's
        // version 3, and orders by ascending id: 3, 5, 12, 299.
        var (handler, model, _, log) = Open("bank 51971", "12 2", "3 1", "5 2", "5 3", "299 1", "selected 12 2");

        handler.Read();

        Assert.Equal($"3 {Strings.LampSelection_LampName_0} 1, 5 {Strings.LampSelection_LampName_5} {Strings.PromptText} 3, 12 {Strings.LampSelection_LampName_12} 2, 299 {Strings.LampSelection_DefaultLampType} 1", Lamps(model));
        // Index 2 is lamp 12, the device's selected lamp.
        Assert.Equal(2, model.SelectedLampIndex.Value);
        Assert.True(model.IsValid);
        Assert.Equal(new[] { "Reading done " }, log);
    }

    [Fact]
    public void ReadingBankC80DListsTheCountedLampsAndTheSelectedOne()
    {
        // This layout gives the entry count, 3, at address 6, then the next entry on each read of
        // address 9.
        var (handler, model, _, _) = Open("bank 0xC80D", "6 2", "2 1", "25 1", "selected 2 1");

        handler.Read();

        Assert.Equal(3, handler.Script.GetData(FeatureSet.GenericLampSelection.AvailableLamps).Rows.Count);
        Assert.Equal($"2 Green LED 1, 6 Color Temperature 2, 25 {Strings.LampTypeUnknown} 1", Lamps(model));
        Assert.Equal(0, model.SelectedLampIndex.Value);
    }

    [Theory]
    [InlineData("51971")]
    [InlineData("0xC80D")]
    public void WritingSendsTheChosenLampToTheDevice(string bank)
    {
        var (handler, model, device, log) = Open("bank " + bank, "3 1", "12 2", "selected 3 1");
        handler.Read();

        // Index 1 is lamp 12 in the read list 3, 12. The select command carries the version, then
        // the id in two bytes on 51971 or one byte on 0xC80D.
        model.SelectedLampIndex.Value = 1;
        handler.Write();

        Assert.Equal((12, 2), (device.SelectedId, device.SelectedVersion));
        Assert.Equal("Saving done ", log.Last());
    }

    [Fact]
    public void WritingTakesTheDevicesNewVersionOfTheChosenLamp()
    {
        var device = new LampController(new[] { "bank 51971", "3 1", "12 3", "selected 3 1" });
        // No read comes first: the model holds lamp 12 at version 1, while the device lists it at
        // version 3.
        var (handler, _, _, log) = Open(device, device, Model(0, Lamp(12, "Lamp", 1)));

        handler.Write();

        // The device's version of the chosen id is what gets sent, not the model's.
        Assert.Equal((12, 3), (device.SelectedId, device.SelectedVersion));
        Assert.Equal(new[] { "Saving done " }, log);
    }

    [Fact]
    public void WritingFailsWhenTheChosenLampIsGoneFromTheDevice()
    {
        var device = new LampController(new[] { "bank 0xC80D", "3 1", "12 3", "selected 3 1" });
        var (handler, _, _, log) = Open(device, device, Model(0, Lamp(9, "Lamp", 1)));

        handler.Write();

        // Lamp 9 is not on the device, so the selection is untouched and the failure's message is
        // the tooltip text.
        Assert.Equal((3, 1), (device.SelectedId, device.SelectedVersion));
        Assert.Equal(new[] { $"Saving failed {Strings.TooltipText}" }, log);
    }

    [Fact]
    public void WritingALampIdThatTheScriptRejectsReportsAnErrorAndFails()
    {
        var (handler, model, device, log) = Open("bank 51971", "3 1", "299 2", "selected 3 1");
        handler.Read();

        // Index 1 is lamp 299 in the read list 3, 299.
        model.SelectedLampIndex.Value = 1;
        handler.Write();

        Assert.Equal((3, 1), (device.SelectedId, device.SelectedVersion));
        Assert.StartsWith("error ", log[1]);
        Assert.StartsWith("Saving failed", log[2]);
    }

    [Fact]
    public void ReadAndWriteEndWhenTheDeviceAnswersLater()
    {
        var device = new LampController(new[] { "bank 0xC80D", "3 1", "12 2", "selected 12 2" });
        var later = new Later(device);
        var (handler, model, _, log) = Open(later, device, new LampSelectionViewModel("LampSelection", "Lamp Selection"));

        handler.Read();
        Assert.Empty(log);
        later.Answer();
        Assert.Equal(new[] { "Reading done " }, log);
        Assert.Equal(1, model.SelectedLampIndex.Value);

        model.SelectedLampIndex.Value = 0;
        later.FailWrites = true;
        handler.Write();
        later.Answer();
        Assert.Equal(FeatureStates.Idle, handler.State);
        Assert.StartsWith("Saving failed", log.Last());
    }
}
