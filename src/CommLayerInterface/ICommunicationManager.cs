using System;
using CommLayer;
using NetworkLayout;

namespace CommLayerInterface
{
    /// <summary>
    /// The link to the devices. An answer may come later, or at once inside the call.
    /// </summary>
    public interface ICommunicationManager
    {
        void ReadMemoryBank(NetworkNode node, ushort memoryBank, byte address, int length, Action<CommunicationMessage> answer);

        void WriteCommandEntry(NetworkNode node, ushort memoryBank, byte command, byte[] data, Action<CommunicationMessage> answer);
    }
}
