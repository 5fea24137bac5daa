using System;
using System.IO;

//
// Support for Custom Serialization
//
namespace ZalreTro {
    /// <summary>
    /// Identify functionality to convert to/from object being implemented to/from 
    /// specific serialized format (e.g. XML or Binary).
    /// </summary>
    public interface IMxSerializable {
        /// <summary>
        /// Convert from object model to serialized form.
        /// </summary>
        /// <param name="info">Information about serialization.</param>
        /// <param name="type">Type of serialization (e.g. XML).</param>
        void GetObjectData(MxSerializationInfo info, MxSerializationType type);
    }

    /// <summary>
    /// Handler of custom serialization.
    /// </summary>
    public interface ISerializeService {
        /// <summary>
        /// Serialize object.
        /// </summary>
        /// <param name="stream">Destination.</param>
        /// <param name="entry">Object to convert.</param>
        /// <returns>True for success.</returns>
        Boolean Serialize(Stream stream, Object entry);
        /// <summary>
        /// Deserialize object.
        /// </summary>
        /// <param name="stream">Source.</param>
        /// <returns>Object.</returns>
        Object Deserialize(Stream stream);
    }
}
