/*
 * Writes an object to an XML file and reads it back with XmlSerializer; each call opens and closes
 * its own file, and writing takes the type from the value.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace BelbeTia.Core
{
	/// <summary>
	/// Reads and writes objects as XML files.
	/// </summary>
	public static class Serializer
	{
		public static object XmlDeserialize(string fileName, Type type)
		{
			using (FileStream stream = File.OpenRead(fileName))
				return new XmlSerializer(type).Deserialize(stream);
		}

		public static void XmlSerialize(string fileName, object value)
		{
			using (FileStream stream = File.Create(fileName))
				new XmlSerializer(value.GetType()).Serialize(stream, value);
		}
	}
}
