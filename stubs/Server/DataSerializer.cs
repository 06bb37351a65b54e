// Stands in for the protobuf-net-data package (ProtoBuf.Data.DataSerializer), which is not served
// here. Only what the app calls: the company's server stand-in writes a DataSet with Serialize,
// and the app reads it back with DeserializeDataSet, naming the tables in the order they come.
// The encoding is the DataSet's own XML with its schema.
using System.Data;
using System.IO;

namespace ProtoBuf.Data
{
    public static class DataSerializer
    {
        public static void Serialize(Stream stream, DataSet dataSet)
        {
            dataSet.WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        public static DataSet DeserializeDataSet(Stream stream, params string[] tables)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(stream, XmlReadMode.ReadSchema);
            for (int i = 0; tables != null && i < tables.Length && i < ds.Tables.Count; i++)
                ds.Tables[i].TableName = tables[i];
            return ds;
        }
    }
}
