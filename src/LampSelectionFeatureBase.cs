using System;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;
using FeatureGenerics.Scripts;

/// <summary>
/// Base class for the Lamp Selection Feature
/// </summary>
internal abstract class LampSelectionFeatureBase : FeatureScript
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LampSelectionFeatureBase" /> class.
    /// </summary>
    /// <param name="commManager">The comm manager.</param>
    internal LampSelectionFeatureBase(ICommunicationManager commManager)
        : base(commManager, null)
    {
    }

    /// <summary>
    /// Starts getting the lamps available from lamp controller.
    /// </summary>
    /// <param name="node">Network node in which command is to be sent</param>
    internal abstract void GetLampsAvailable(NetworkNode node);

    /// <summary>
    /// Starts reading the selected lamp.
    /// </summary>
    /// <param name="node">Network node in which command is to be sent</param>
    internal abstract void RefreshSelectedLamp(NetworkNode node);

    /// <summary>
    /// Starts setting the lamp selection.
    /// </summary>
    /// <param name="selectedLampId">The selected lamp id.</param>
    /// <param name="selectedLampVersion">The selected lamp version.</param>
    /// <param name="node">Network node in which command is to be sent</param>
    internal abstract void SelectLamp(int selectedLampId, int selectedLampVersion, NetworkNode node);

    /// <summary>
    /// Stores the available lamp.
    /// </summary>
    /// <param name="lampNumber">The lamp number.</param>
    /// <param name="lampType">Type of the lamp.</param>
    /// <param name="lampVersion">The lamp version.</param>
    protected abstract void AddAvailableLamp(int lampNumber, string lampType, int lampVersion);

    /// <summary>
    /// Stores the selected lamp id.
    /// </summary>
    /// <param name="selectedLampId">The selected lamp id.</param>
    /// <param name="selectedLampVersion">The selected lamp version.</param>
    protected abstract void AddSelectedLamp(int selectedLampId, int selectedLampVersion);

    /// <summary>
    /// Clears the retrieved lamp types and starts reading the available lamps.
    /// </summary>
    /// <param name="node">Network node in which command is to be sent</param>
    protected abstract void ClearRetrievedTypes(NetworkNode node);

    /// <summary>
    /// Reads the selected lamp.
    /// </summary>
    /// <param name="node">Network node in which command is to be sent</param>
    protected abstract void ReadSelectedLampBank(NetworkNode node);

    /// <summary>
    /// Sends the lamp selection.
    /// </summary>
    /// <param name="lampId">The lamp id.</param>
    /// <param name="lampVersion">The lamp version.</param>
    /// <param name="node">Network node in which command is to be sent</param>
    protected abstract void SendLampSelection(int lampId, int lampVersion, NetworkNode node);
}
