using System.Collections.Generic;
using System.Data;
using FeatureGenerics.ViewModel;

namespace FeatureGenerics.DataHandler
{
    public enum FeatureStates
    {
        Idle,
        Reading,
        Saving
    }

    /// <summary>
    /// A feature's configuration as file data: one table per item.
    /// </summary>
    public class FeatureData
    {
        public FeatureData(string featureId, int? featureIdExtension, int featureVersion)
        {
            FeatureId = featureId;
            FeatureIdExtension = featureIdExtension;
            FeatureVersion = featureVersion;
        }

        public string FeatureId { get; }

        public int? FeatureIdExtension { get; }

        public int FeatureVersion { get; }

        public Dictionary<string, FeatureItemData> ItemData { get; } = new Dictionary<string, FeatureItemData>();
    }

    public class FeatureItemData
    {
        public string ItemName { get; set; }

        public DataTable FeatureData { get; set; }
    }

    /// <summary>
    /// Turns a feature's model into file data and back.
    /// </summary>
    public interface IFileDataHandler
    {
        bool IsDataValidForSaving();

        FeatureData GetFeatureData(bool allowSaving);

        /// <summary>
        /// A model built from the data, or null when the data is not valid.
        /// </summary>
        FeatureViewModel SetFeatureData(FeatureData data, bool allowLoadingEnabled, bool allowLoadingConfiguration);
    }
}
