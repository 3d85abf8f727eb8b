// Stand-in for the NullableTypes library, which can't be had: nullable value types that the
// XmlSerializer reads from an element's text (XML Schema format; an empty element is null).
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace NullableTypes
{
	public struct NullableDecimal : IXmlSerializable
	{
		private decimal? value;

		public static explicit operator NullableDecimal(decimal d) { return new NullableDecimal { value = d }; }

		internal object DbValue { get { return value.HasValue ? value.Value : DBNull.Value; } }

		public override string ToString() { return value.HasValue ? value.Value.ToString() : string.Empty; }

		XmlSchema IXmlSerializable.GetSchema() { return null; }

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementContentAsString().Trim();
			value = text.Length == 0 ? null : XmlConvert.ToDecimal(text);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (value.HasValue) writer.WriteString(XmlConvert.ToString(value.Value));
		}
	}

	public struct NullableDateTime : IXmlSerializable
	{
		private DateTime? value;

		public static explicit operator NullableDateTime(DateTime d) { return new NullableDateTime { value = d }; }

		internal object DbValue { get { return value.HasValue ? value.Value : DBNull.Value; } }

		public override string ToString() { return value.HasValue ? value.Value.ToString() : string.Empty; }

		XmlSchema IXmlSerializable.GetSchema() { return null; }

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementContentAsString().Trim();
			value = text.Length == 0 ? null : XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (value.HasValue) writer.WriteString(XmlConvert.ToString(value.Value, XmlDateTimeSerializationMode.RoundtripKind));
		}
	}
}
