using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace BribeTo.Utils.Data
{
    /// <summary>
    /// DataSet to bytes and back. The DataSet keeps its schema, its row states and the original
    /// values of changed and deleted rows (BinaryFormatter over the DataSet's own serialization).
    /// </summary>
    public static class AdoNetHelper
    {
        public static byte[] SerializeDataSet(DataSet pDataSet)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, pDataSet);
                return ms.ToArray();
            }
        }

        public static DataSet DeserializeDataSet(byte[] pBytes)
        {
            using (MemoryStream ms = new MemoryStream(pBytes))
            {
                return (DataSet)new BinaryFormatter().Deserialize(ms);
            }
        }

        public static Task<DataSet> DeserializeDataSetAsync(byte[] pBytes)
        {
            return Task.Run(() => DeserializeDataSet(pBytes));
        }
    }
}
