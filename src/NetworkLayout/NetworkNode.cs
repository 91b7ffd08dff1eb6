using System.Collections.Generic;

namespace NetworkLayout
{
    /// <summary>
    /// A device node of the network.
    /// </summary>
    public class NetworkNode
    {
        public NetworkNode(params ushort[] memoryBanks)
        {
            MemoryBanks = new List<ushort>(memoryBanks);
        }

        /// <summary>
        /// The memory banks that the node has.
        /// </summary>
        public List<ushort> MemoryBanks { get; }
    }
}
