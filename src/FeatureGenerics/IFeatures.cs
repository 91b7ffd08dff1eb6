using FeatureGenerics.Scripts;
using NetworkLayout;

namespace FeatureGenerics
{
    /// <summary>
    /// What a data handler needs of its feature: the script and the nodes it talks to.
    /// </summary>
    public interface IFeatures
    {
        FeatureScript Script { get; }

        NetworkNode ReadNode { get; }

        NetworkNode WriteNode { get; }
    }
}
