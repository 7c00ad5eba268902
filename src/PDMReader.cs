using System.Collections.Generic;
using System.Xml;

namespace PDMReader
{
	/// <summary>
	/// 	An object of a PowerDesigner model file: its attributes as strings and its collections as
	/// 	<see cref="EntityCollection"/>s, each under the name that the file gives it.
	/// </summary>
	public class Entity
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Dictionary<string, object> Properties
		{
			get { return properties; }
		}

		public object this[string name]
		{
			get { return properties[name]; }
		}

		public string Name
		{
			get { return GetString("Name"); }
		}

		public string Code
		{
			get { return GetString("Code"); }
		}

		public bool ContainsProperty(string name)
		{
			return properties.ContainsKey(name);
		}

		public string GetString(string name)
		{
			object value;
			properties.TryGetValue(name, out value);
			return value as string;
		}

		public bool GetBoolean(string name)
		{
			// The tool writes a true flag as "1" and leaves a false one out.
			return GetString(name) == "1";
		}

		public EntityCollection GetEntityCollection(string name)
		{
			// The tool leaves empty collections out of the file.
			object value;
			properties.TryGetValue(name, out value);
			return value as EntityCollection ?? new EntityCollection();
		}

		internal void Read(XmlElement element, Dictionary<string, Entity> entities)
		{
			foreach (XmlElement child in element.SelectNodes("*"))
			{
				if (child.NamespaceURI == "attribute")
				{
					properties[child.LocalName] = child.InnerText;
					if (child.LocalName == "ExtendedAttributesText")
					{
						ReadExtendedAttributes(child.InnerText);
					}
				}
				else if (child.NamespaceURI == "collection")
				{
					var collection = new EntityCollection();
					foreach (XmlElement member in child.SelectNodes("*"))
					{
						// A Ref stands for the object of that Id, wherever the file holds it.
						collection.Add(entities[member.HasAttribute("Ref") ? member.GetAttribute("Ref") : member.GetAttribute("Id")]);
					}
					properties[child.LocalName] = collection;
				}
			}
		}

		/// <summary>
		/// 	Each extension is "{GUID},Extension,N=" followed by N characters of attributes, and each
		/// 	attribute is "{GUID},Attribute,M=" followed by a value of M characters and a line break.
		/// 	The attribute becomes the property "Extension.Attribute".
		/// </summary>
		private void ReadExtendedAttributes(string text)
		{
			string extension = null;
			int extensionEnd = 0;
			int index = 0;
			while (index < text.Length)
			{
				if (text[index] == '\n')
				{
					index++;
					continue;
				}
				int equals = text.IndexOf('=', index);
				string[] header = text.Substring(index, equals - index).Split(',');
				int end = Advance(text, equals + 1, int.Parse(header[2]));
				if (index >= extensionEnd)
				{
					// Past the last extension's attributes, a header starts the next extension.
					extension = header[1];
					extensionEnd = end;
					index = equals + 1;
				}
				else
				{
					properties[extension + "." + header[1]] = text.Substring(equals + 1, end - equals - 1);
					index = end;
				}
			}
		}

		private static int Advance(string text, int index, int count)
		{
			// The tool counts a line break as two characters (CR LF), and the XML reader hands it
			// over as one (LF).
			while (count > 0 && index < text.Length)
			{
				count -= text[index++] == '\n' ? 2 : 1;
			}
			return index;
		}
	}

	/// <summary>
	/// 	The objects of one collection, in the order of the file.
	/// </summary>
	public class EntityCollection : List<Entity>
	{
		public Entity this[string code]
		{
			get { return Find(entity => entity.Code == code); }
		}
	}

	public class Column : Entity
	{
		public string DataType
		{
			get { return GetString("DataType"); }
		}

		public int Length
		{
			get { return GetInt32("Length"); }
		}

		public int Precision
		{
			get { return GetInt32("Precision"); }
		}

		public bool Mandatory
		{
			get { return GetBoolean("Column.Mandatory"); }
		}

		public string DefaultValue
		{
			get { return GetString("DefaultValue"); }
		}

		public string Comment
		{
			get { return GetString("Comment"); }
		}

		private int GetInt32(string name)
		{
			int value;
			int.TryParse(GetString(name), out value);
			return value;
		}
	}

	/// <summary>
	/// 	The o:Model object of a physical data model saved as XML.
	/// </summary>
	public class Model : Entity
	{
		public void LoadFromPdm(string fileName)
		{
			// XmlReader hands line breaks over as LF, as the extended attributes' counts expect.
			var document = new XmlDocument();
			using (var reader = XmlReader.Create(fileName))
			{
				document.Load(reader);
			}
			var namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("o", "object");
			namespaces.AddNamespace("c", "collection");
			var model = document.SelectSingleNode("/Model/o:RootObject/c:Children/o:Model", namespaces);
			if (model == null)
			{
				throw new XmlException(string.Format("'{0}' holds no physical data model.", fileName));
			}

			// Every object is made before any is read, so that a Ref may point forward in the file.
			var elements = document.SelectNodes("//o:*[@Id]", namespaces);
			var entities = new Dictionary<string, Entity>();
			foreach (XmlElement element in elements)
			{
				entities.Add(element.GetAttribute("Id"), element == model ? this : element.LocalName == "Column" ? new Column() : new Entity());
			}
			foreach (XmlElement element in elements)
			{
				entities[element.GetAttribute("Id")].Read(element, entities);
			}
		}
	}
}
