/*
 * Checks the lamp selection view model and its validator without a device. It covers what
 * validation and correction do to the index and the lamp list, how clones, copies and device
 * comparison treat lamps, and how a single lamp compares, sorts and clips its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeatureGenerics.ViewModel;
using FeatureLampSelection;
using Xunit;
using static Lamps;

public class ModelTests
{
    /// <summary>
    /// A view model of another type, whose members do nothing, for the validator's type checks.
    /// </summary>
    private class OtherModel : FeatureViewModel
    {
        public OtherModel() : base("Other", "Other", 1, null) { }

        public override object Clone() => this;

        public override bool EqualsViewModelFromDevice(FeatureViewModel other, bool compareEnable, bool compareConfiguration) => false;

        public override void InitializeParameterDictionary() { }
    }

    [Fact]
    public void ValidatorRejectsNullAndModelsOfAnotherType()
    {
        Assert.Throws<ArgumentException>(() => LampSelectionModelValidator.ValidateViewModel(null));
        Assert.Throws<ArgumentException>(() => LampSelectionModelValidator.ValidateViewModel(new OtherModel()));
        Assert.Throws<ArgumentException>(() => LampSelectionModelValidator.ValidateModel(new OtherModel()));
    }

    [Fact]
    public void ValidatorTurnsNoSelectionIntoTheFirstLampMarkedInvalid()
    {
        // Index -1 means no lamp is chosen.
        var model = Model(-1, Lamp(3, "A", 1), Lamp(7, "B", 2));

        model.ValidateModelDelegate(model);

        Assert.Equal(0, model.SelectedLampIndex.Value);
        Assert.Equal(ParameterStatus.Invalid, model.SelectedLampIndex.Status);
        Assert.False(model.IsValid);
        model.SelectedLampIndex.Value = 1;
        model.ValidateModelDelegate(model);
        Assert.True(model.IsValid);
        // There are two lamps, so index 2 is past the end and the model turns invalid again.
        model.SelectedLampIndex.Value = 2;
        model.ValidateModelDelegate(model);
        Assert.False(model.IsValid);
    }

    [Fact]
    public void ValidatorMarksAnEmptyLampListInvalid()
    {
        var model = Model(0);

        // With no lamps there is nothing to select, and the list itself is marked invalid.
        model.CorrectModelDelegate(model);

        Assert.Equal(ParameterStatus.Invalid, model.SelectableLamps.Status);
        Assert.False(model.IsValid);
    }

    [Fact]
    public void CloneAndCopyCarryTheLampsAndTheIndex()
    {
        var model = Model(1, Lamp(3, "A", 1), Lamp(7, "B", 2));
        var clone = (LampSelectionViewModelData)model.Clone();
        var copy = Model(0, Lamp(9, "C", 1));
        // Copy overwrites the copy's own lamp 9 with the source's lamps and index.
        copy.Copy(model);

        foreach (LampSelectionViewModelData other in new[] { clone, copy })
        {
            Assert.True(model.SelectableLamps.Equals(other.SelectableLamps));
            Assert.Equal(1, other.SelectedLampIndex.Value);
            // The lamps are equal in value but are new objects, so changing one model's lamp
            // leaves the other's alone.
            Assert.NotSame(model.SelectableLamps.Parameters[0], other.SelectableLamps.Parameters[0]);
        }
    }

    [Fact]
    public void EqualsViewModelFromDeviceComparesTheIndexAndTheLampIds()
    {
        var model = Model(1, Lamp(3, "A", 1), Lamp(7, "B", 2));

        // These count as equal though order, types and versions differ: the index is compared as a
        // number, and the lamps by their ids in any order.
        Assert.True(model.EqualsViewModelFromDevice(Model(1, Lamp(7, "X", 5), Lamp(3, "Y", 4)), true, true));
        Assert.False(model.EqualsViewModelFromDevice(Model(0, Lamp(3, "A", 1), Lamp(7, "B", 2)), true, true));
        Assert.False(model.EqualsViewModelFromDevice(Model(1, Lamp(3, "A", 1), Lamp(8, "B", 2)), true, true));
    }

    [Fact]
    public void LampsAreEqualByIdTypeAndVersionAndSortByDescendingId()
    {
        Assert.True(Lamp(3, "A", 1).Equals(Lamp(3, "A", 1)));
        Assert.False(Lamp(3, "A", 1).Equals(Lamp(3, "B", 1)));
        Assert.False(Lamp(3, "A", 1).Equals(Lamp(3, "A", 2)));

        var lamps = new List<LampSelection> { Lamp(3, "A", 1), Lamp(9, "B", 1), Lamp(5, "C", 1) };
        // The natural order puts higher ids first: 9, 5, 3.
        lamps.Sort();

        Assert.Equal(new[] { 9, 5, 3 }, lamps.Select(lamp => lamp.Id.Value));
    }

    [Fact]
    public void ALampIdBeyondMaxIsInvalidUntilClipped()
    {
        var lamp = Lamp(3, "A", 1);
        // One past Max makes Validate mark the lamp invalid, and Clip then pulls the id back to
        // Max.
        lamp.Id.Value = lamp.Id.Max + 1;

        lamp.Validate();
        Assert.False(lamp.IsValid);

        lamp.Clip();
        Assert.True(lamp.IsValid);
        Assert.Equal(lamp.Id.Max, lamp.Id.Value);
    }
}
