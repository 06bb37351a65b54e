using System.Linq;


namespace BribeTo.Utils.Serialization
{
    /// <summary>
    /// Interface for custom object serialization (overriding the default fast serializer)
    /// </summary>
    public interface IOwnedDataSerializable
    {
        /// <summary>
        /// Serializes the object's contents to a binary stream
        /// </summary>
        /// <param name="writer">the writer to write to</param>
        /// <param name="context">an optional context reference to an object that is handling the overall object graph</param>
        void SerializeOwnedData(SerializationWriter writer, object context);

        /// <summary>
        /// Deserializes the object's contents from a binary stream
        /// </summary>
        /// <param name="reader">the reader to read from</param>
        /// <param name="context">an optional context reference to the object that is handling the overall object graph</param>
        void DeserializeOwnedData(SerializationReader reader, object context);
    }
}
