// Stand-in for the outside SerializableDictionary script: a Dictionary that XmlSerializer can write
// and read, as <item><key>..</key><value>..</value></item> elements.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
	public XmlSchema GetSchema() { return null; }

	public void ReadXml(XmlReader reader)
	{
		XmlSerializer keys = new XmlSerializer(typeof(TKey)), values = new XmlSerializer(typeof(TValue));
		bool empty = reader.IsEmptyElement;
		reader.Read();
		if (empty) return;
		while (reader.MoveToContent() == XmlNodeType.Element) {
			reader.ReadStartElement("item");
			reader.ReadStartElement("key");
			TKey key = (TKey)keys.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadStartElement("value");
			TValue value = (TValue)values.Deserialize(reader);
			reader.ReadEndElement();
			reader.ReadEndElement();
			Add(key, value);
		}
		reader.ReadEndElement();
	}

	public void WriteXml(XmlWriter writer)
	{
		XmlSerializer keys = new XmlSerializer(typeof(TKey)), values = new XmlSerializer(typeof(TValue));
		XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
		ns.Add("", "");
		foreach (KeyValuePair<TKey, TValue> pair in this) {
			writer.WriteStartElement("item");
			writer.WriteStartElement("key");
			keys.Serialize(writer, pair.Key, ns);
			writer.WriteEndElement();
			writer.WriteStartElement("value");
			values.Serialize(writer, pair.Value, ns);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
