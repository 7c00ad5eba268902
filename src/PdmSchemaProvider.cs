/*
 * Serves schema metadata to SchemaExplorer callers by reading a model file through PDMReader
 * rather than querying a live database. A connection string is reduced to a file path by taking
 * the text after its last '='. GetModel loads one Model per connection string, caches it, and the
 * table, column, key and primary-key queries read it. Those queries pull entities from the model's
 * "Tables" and "References" collections and turn them into SchemaExplorer objects, with extra
 * values carried as extended properties. ShowEditor writes connection strings as "pdmfilename="
 * plus a path, which GetPdmFileName splits back apart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using SchemaExplorer;
using PDMReader;
using System.Windows.Forms;

namespace SchemaExplorer
{
	/// <summary>
	/// 	A Pdm implementation of <see cref="IDbSchemaProvider"/>.
	/// </summary>
	public class PdmSchemaProvider : IDbSchemaProvider, IDbConnectionStringEditor
	{

        /// <summary>
        /// Set only through ShowEditor; the schema methods never read it and use the
        /// connectionString argument they are given instead.
        /// </summary>
        private string m_ConnectionString;

        /// <summary>
        /// Keyed by the exact connection string text, so two strings naming the same file with
        /// different prefixes or letter case load two separate models. An entry stays for the
        /// provider's lifetime, so edits to the file after the first load are not seen.
        /// </summary>
        private Dictionary<string, Model> models = new Dictionary<string, Model>();

        /// <summary>
        /// Returns everything after the last '=': "pdmfilename=model.pdm" gives "model.pdm". A
        /// string with no '=' comes back whole, and a path that itself contains '=' is cut at that
        /// sign.
        /// </summary>
        private string GetPdmFileName(string connectionString)
        {
            // Null or empty input yields an empty path, which GetModel would pass on to
            // LoadFromPdm.
            if (string.IsNullOrEmpty(connectionString))
            {
                return "";
            }
            else
            {
                var items = connectionString.Split('=');
                return items[items.Length - 1];
            }
        }

        private Model GetModel(string connectionString)
        {
            // The model is loaded lazily on first use of a connection string; later calls with the
            // same string reuse the cached instance.
            if (!models.ContainsKey(connectionString))
            {
                var model = new Model();
                // If LoadFromPdm throws, the Add below is skipped, so nothing is cached and the
                // next call with that string tries the load again.
                model.LoadFromPdm(GetPdmFileName(connectionString));
                models.Add(connectionString, model);
            }
            return models[connectionString];
        }

        private Entity GetTable(Model model, string tableName)
        {
            // Assumes the model's "Tables" property holds an EntityCollection; the cast throws
            // InvalidCastException otherwise.
            var tables = (EntityCollection)model["Tables"];
            return tables[tableName];
        }

        private EntityCollection GetColumns(Entity table)
        {
            var columns = (EntityCollection)table["Columns"];
            return columns;
        }

		#region IDbConnectionStringEditor Members

        public string ConnectionString
        {
            get { return this.m_ConnectionString; }
            private set { this.m_ConnectionString = value; }
        }

		public bool EditorAvailable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns true only when the dialog closes with OK, and only then replaces
		/// ConnectionString; cancelling leaves the previous value in place.
		/// </summary>
		public bool ShowEditor(string currentConnectionString)
		{
			// A dialog shown modally is not disposed on close, so the using frees it.
			using (ConnectionStringEditor editor = new ConnectionStringEditor())
			{
				// Pre-fills the box with only the path part, so the "pdmfilename=" prefix is
				// stripped for editing and added back on OK.
				editor.textBox1.Text = GetPdmFileName(currentConnectionString);

				if (editor.ShowDialog() == DialogResult.OK)
				{
                    // This format round-trips with GetPdmFileName, which splits on the '=' written
                    // here.
                    this.ConnectionString = "pdmfilename=" + editor.textBox1.Text;
					return true;
				}
			}

			return false;
		}

		#endregion

		#region IDbSchemaProvider Members

		public string Description
		{
			get
			{
				// Description and Name both return the runtime type name, so a subclass reports
				// its own name.
				return this.GetType().Name;
			}
		}

		public ParameterSchema[] GetCommandParameters(string connectionString, CommandSchema command)
		{
			throw new NotImplementedException();
		}

		public CommandResultSchema[] GetCommandResultSchemas(string connectionString, CommandSchema command)
		{
			throw new NotImplementedException();
		}

		public string GetCommandText(string connectionString, CommandSchema command)
		{
			throw new NotImplementedException();
		}

		public CommandSchema[] GetCommands(string connectionString, DatabaseSchema database)
		{
			throw new NotImplementedException();
		}

		public string GetDatabaseName(string connectionString)
		{
            var model = GetModel(connectionString);
            return model.Name;
		}

		/// <summary>
		/// Chooses what to return by the runtime type name as a string, so a subclass of a listed
		/// schema type matches no case and reaches the default branch.
		/// </summary>
		public ExtendedProperty[] GetExtendedProperties(string connectionString, SchemaObjectBase schemaObject)
		{
            var model = GetModel(connectionString);
            var extendedProperties = new List<ExtendedProperty>();
            string objectName = schemaObject.Name;

            string schemaType = schemaObject.GetType().Name;

            PDMReader.Entity table = null;
			switch(schemaType)
			{
				case "ColumnSchema":
                    {
                        var schema = (ColumnSchema)schemaObject;
                        objectName = string.Format("{0}.{1}", schema.Table.Name, schema.Name);
                        // Looks up the table by the column's table name, then the column by name
                        // within that table's "Columns" collection, and copies the column entity's
                        // string properties.
                        table = model.GetEntityCollection("Tables")[schema.Table.Name].GetEntityCollection("Columns")[schema.Name];
                        EntityToExtendedProperties(table, extendedProperties);
                        break;
                    }
				case "ViewColumnSchema":
                    {
                        var schema = (ViewColumnSchema)schemaObject;
                        objectName = string.Format("{0}.{1}", schema.View.Name, schema.Name);
                        break;
                    }
				case "CommandSchema":
                    {
                        break;
                    }
                case "DatabaseSchema":
                    objectName = "Database";
                    // Both enum dictionaries are built from the model's "ExtendedObjects"
                    // collection, when present, not from any single table.
                    EntityToExtendedProperties(table, extendedProperties);

                    var enumMembers = new Dictionary<string, string>();
                    var enumDescriptions = new Dictionary<string, string>();
                    if (model.ContainsProperty("ExtendedObjects"))
                    {
                        foreach (Entity entity in model.GetEntityCollection("ExtendedObjects"))
                        {
                            // Only entities whose Stereotype is exactly "Enum" are taken, keyed by
                            // Code; two such entities with the same Code make Dictionary.Add throw
                            // ArgumentException.
                            if (entity.GetString("Stereotype") == "Enum")
                            {
                                enumMembers.Add(entity.Code, entity.GetString("TitanExtension.EnumMember"));
                                enumDescriptions.Add(entity.Code, entity.Name);
                            }
                        }
                    }
                    // Both entries are added even when no enums were found, so a DatabaseSchema
                    // result always carries the EnumMembers and EnumDescriptions keys.
                    extendedProperties.Add(new ExtendedProperty("EnumMembers", enumMembers, DbType.Object));
                    extendedProperties.Add(new ExtendedProperty("EnumDescriptions", enumDescriptions, DbType.Object));
                    break;
				case "IndexSchema":
                    {
                        break;
                    }
				case "ParameterSchema":
                    {
                        break;
                    }
                case "PrimaryKeySchema":
                    {
                        break;
                    }
                case "TableKeySchema":
                    {
                        break;
                    }
                case "TableSchema":
                    {
                        // Uses the schema object's own name as the key into the model's table
                        // collection.
                        table = model.GetEntityCollection("Tables")[objectName];
                        EntityToExtendedProperties(table, extendedProperties);
                        break;
                    }
				case "ViewSchema":
                    {
                        break;
                    }
                case "MemberColumnSchema":
                    {
                        var schema = (MemberColumnSchema)schemaObject;
                        objectName = string.Format("{0}.{1}", schema.Table.Name, schema.Name);
                        break;
                    }
                case "CommandResultColumnSchema":
                    {
                        var schema = (CommandResultColumnSchema)schemaObject;
                        objectName = string.Format("{0}.{1}", schema.Command.Name, schema.Name);
                        break;
                    }
				default:
					// Any type name not listed throws; the listed cases that only break return an
					// empty array.
					throw new NotSupportedException(string.Format("Unexpected SchemaExplorer type '{0}' encountered.  Extended properties are not yet supported for this type.", schemaType));
			}
			return extendedProperties.ToArray();
		}

        /// <summary>
        /// Copies only string-valued properties; collections, numbers and other values are skipped.
        /// Each copy is typed DbType.String, and a null entity adds nothing.
        /// </summary>
        private void EntityToExtendedProperties(Entity entity, List<ExtendedProperty> extendedProperties)
        {
            if (entity == null) return;
            foreach (var item in entity.Properties)
            {
                if (item.Value is string)
                {
                    extendedProperties.Add(new ExtendedProperty(item.Key, item.Value, GetDbTypeFromSystemType(typeof(string))));
                }
            }
        }

		public ColumnSchema[] GetTableColumns(string connectionString, TableSchema table)
        {
            // Each call walks the cached model's column collection for the table and builds fresh
            // ColumnSchema objects.
            var model = GetModel(connectionString);
            var dbTable = GetTable(model, table.Name);
            var dbColumns = GetColumns(dbTable);

            var columns = new List<ColumnSchema>();
            foreach (PDMReader.Column dbColumn in dbColumns)
            {
                string defaultValue = dbColumn.DefaultValue;
                // Every column gets ObjectID 1 and LastAnalyzed set to the time of this call.
                int objectId = 1;
                DateTime lastAnalyzed = DateTime.Now;
                var extendedProperties = new List<ExtendedProperty>();
                string comment = dbColumn.Comment;
                if (!string.IsNullOrEmpty(dbColumn.GetString("TitanExtension.FullTextSearch")))
                {
                    extendedProperties.Add(new ExtendedProperty("FullTextSearch", dbColumn.GetString("TitanExtension.FullTextSearch"), DbType.String));
                }

                // A Sequence entry is added only when the column links exactly one sequence; zero
                // or several add nothing.
                if (dbColumn.ContainsProperty("Sequence") && dbColumn["Sequence"] is EntityCollection && ((EntityCollection)dbColumn["Sequence"]).Count == 1)
                {
                    var sequence = ((EntityCollection)dbColumn["Sequence"])[0];
                    extendedProperties.Add(new ExtendedProperty("Sequence", sequence.Code, DbType.String));
                }

                if (dbColumn.ContainsProperty("ExtendedCollections") && dbColumn["ExtendedCollections"] is EntityCollection)
                {
                    foreach (var entityItem in (EntityCollection)dbColumn["ExtendedCollections"])
                    {
                        // Each extended collection named "Enum" adds its own CSharpType entry,
                        // holding the Code of the first entity in its Content collection.
                        if (entityItem.Name == "Enum")
                        {
                            // Index 0 requires Content to hold at least one entity.
                            var content = ((EntityCollection)entityItem["Content"])[0];
                            extendedProperties.Add(new ExtendedProperty("CSharpType", content.Code, DbType.String));
                        }
                    }
                }

                // A non-empty Identity string gates the property; its value then comes from
                // GetBoolean on the same key.
                if (!string.IsNullOrEmpty(dbColumn.GetString("Identity")))
                {
                    extendedProperties.Add(new ExtendedProperty("CS_IsIdentity", dbColumn.GetBoolean("Identity"), DbType.Boolean));
                }
                // A null comment becomes an empty description, so CS_Description is present on
                // every column.
                extendedProperties.Add(new ExtendedProperty("CS_Description", comment ?? "", DbType.String));
                extendedProperties.Add(new ExtendedProperty("CS_Default", defaultValue, DbType.String, PropertyStateEnum.ReadOnly));
                extendedProperties.Add(new ExtendedProperty("CS_ObjectID", objectId, DbType.Int32, PropertyStateEnum.ReadOnly));
                extendedProperties.Add(new ExtendedProperty("CS_LastAnalyzed", lastAnalyzed, DbType.DateTime, PropertyStateEnum.ReadOnly));

                string datatype = dbColumn.DataType;
                string nativeDataType = datatype;
                // Drops the size suffix for type lookups: "VARCHAR2(50)" becomes "VARCHAR2", while
                // the full "VARCHAR2(50)" is still passed as the native type text.
                if (nativeDataType.Contains("("))
                {
                    nativeDataType = nativeDataType.Remove(nativeDataType.IndexOf("("));
                }

                var columnSchema = new ColumnSchema(table,
                                                     dbColumn.Code,
                                                     GetDbType(nativeDataType, dbColumn.Length, dbColumn.Precision),
                                                     datatype,
                                                     GetDBTypeLength(nativeDataType.ToUpper(), dbColumn.Length),
                                                     (byte)Math.Min(dbColumn.Length, byte.MaxValue),
                                                     dbColumn.Precision,
                                                     !dbColumn.Mandatory,
                                                     extendedProperties.ToArray());
                columns.Add(columnSchema);
            }

            return columns.ToArray();
		}

		public DataTable GetTableData(string connectionString, TableSchema table)
		{
			throw new NotImplementedException();
		}

		public IndexSchema[] GetTableIndexes(string connectionString, TableSchema table)
		{
			throw new NotImplementedException();
		}

		public TableKeySchema[] GetTableKeys(string connectionString, TableSchema table)
		{
            var model = GetModel(connectionString);

            var tableKeys = new List<TableKeySchema>();
            // Scans every reference in the model and keeps those whose first ChildTable entity's
            // Code equals the requested table's name.
            var keyCollection = model.GetEntityCollection("References");

            foreach (Entity key in keyCollection)
            {
                // Index 0 requires each reference to have at least one ChildTable entity, and
                // likewise ParentTable, Object1 and Object2 below.
                var childTable = key.GetEntityCollection("ChildTable")[0];
                if (childTable.Code != table.Name) continue;

                var parentTable = key.GetEntityCollection("ParentTable")[0];
                var joins = key.GetEntityCollection("Joins");

                var columns = new List<string>();
                var parentColumns = new List<string>();

                // Object1 supplies the parent column and Object2 the child column of each join,
                // appended in join order so position i in both lists forms one column pair.
                foreach (Entity join in joins)
                {
                    parentColumns.Add(join.GetEntityCollection("Object1")[0].Code);
                    columns.Add(join.GetEntityCollection("Object2")[0].Code);
                }

                // Owner names for both tables are passed as empty strings.
                var tableKey = new TableKeySchema(table.Database, key.Code, columns.ToArray(), "", childTable.Code, parentColumns.ToArray(), "", parentTable.Code);
                tableKeys.Add(tableKey);
            }

            return tableKeys.ToArray();
        }

        public PrimaryKeySchema GetTablePrimaryKey(string connectionString, TableSchema table)
        {
            var model = GetModel(connectionString);
            var dbTable = GetTable(model, table.Name);
            PrimaryKeySchema primaryKey = null;
            // Returns null when the table has no PrimaryKey property; otherwise the columns come
            // from the first key's "Key.Columns" collection and the key name is empty.
            if (dbTable.ContainsProperty("PrimaryKey"))
            {
                var primaryKeyColumns = (EntityCollection)((EntityCollection)dbTable["PrimaryKey"])[0]["Key.Columns"];
                var columnsNames = new List<string>();
                foreach (Column column in primaryKeyColumns)
                {
                    columnsNames.Add(column.Code);
                }

                primaryKey = new PrimaryKeySchema(table, "", columnsNames.ToArray());
            }
            return primaryKey;
        }

        public TableSchema[] GetTables(string connectionString, DatabaseSchema database)
        {
            var model = GetModel(connectionString);

            var tables = new List<TableSchema>();
            var entities = (EntityCollection)model["Tables"];
            // Every entity in "Tables" becomes a TableSchema named by its Code, with an empty
            // owner and the current time as its date.
            foreach (Entity item in entities)
            {
                var table = new TableSchema(database, item.Code, "", DateTime.Now);
                tables.Add(table);
            }

            return tables.ToArray();
        }

        public ViewColumnSchema[] GetViewColumns(string connectionString, ViewSchema view)
        {
            throw new NotImplementedException();
        }

        public DataTable GetViewData(string connectionString, ViewSchema view)
        {
            throw new NotImplementedException();
        }

        public string GetViewText(string connectionString, ViewSchema view)
        {
            throw new NotImplementedException();
        }

        public ViewSchema[] GetViews(string connectionString, DatabaseSchema database)
        {
            throw new NotImplementedException();
        }

        public void SetExtendedProperties(string connectionString, SchemaObjectBase schemaObject)
        {
            throw new NotImplementedException();
        }

        public string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

		#endregion

		#region Helper Methods
		/// <summary>
		/// Matches the type name exactly, so callers upper-case it first; only the listed string
		/// and binary types keep their length, all others give 0.
		/// </summary>
		private static int GetDBTypeLength(string dataTypeName, int length)
		{
			switch (dataTypeName)
			{
				case "VARCHAR2":
				case "NVARCHAR2":
				case "VARCHAR":
				case "NVARCHAR":
				case "CHAR":
				case "LONG":
				case "RAW":
				case "LONG RAW":
				case "CLOB":
				case "NCLOB":
				case "BLOB":
					return length;
				default:
					return 0;
			}
		}

		private static int GetDBTypeLength(IDataRecord reader)
		{
			// The cast requires DATA_TYPE to hold a string; a DBNull value makes it throw.
			string dataTypeName = (string)reader["DATA_TYPE"];
			int length = 0;

			try
			{
				// A DATA_LENGTH that cannot be converted leaves length at 0 rather than failing
				// the call.
				length = Convert.ToInt32(reader["DATA_LENGTH"]);
			}
			catch
			{
				//do nothing			
			}

			return GetDBTypeLength(dataTypeName, length);
		}

		/// <summary>
		/// Returns a corresponding <see cref="DbType"/> for a given CLR <see cref="Type"/>.
		/// </summary>
		/// <remarks>
		/// Although this is a partially-lossy conversion (e.g. you cannot distinguish between <see cref="DbType.String"/>
		/// <see cref="DbType.AnsiString"/> and <see cref="DbType.Date"/> and <see cref="DbType.DateTime"/>), you can use 
		/// this as a general rule-of-thumb for representation in UI elements.  Do not rely on it as the exact conversion
		/// to and from the database.
		/// </remarks>
		/// <example>
		/// <code>
		/// DbType dbType = GetDbType(typeof(System.String));
		/// Console.WriteLine(dbType);
		/// </code>
		/// </example>
		/// <param name="type">The <see cref="Type"/> to translate into a <see cref="DbType"/>.</param>
		/// <returns>A corresponding <see cref="DbType"/> to the given <see cref="Type"/></returns>
		private static DbType GetDbTypeFromSystemType(Type type)
		{
			// Tests exact type equality, so nullable or derived types match nothing and reach the
			// throw.
			if (type == typeof(System.String)) return DbType.String;
			if (type == typeof(System.Boolean)) return DbType.Boolean;
			if (type == typeof(System.Byte)) return DbType.Byte;
			if (type == typeof(System.SByte)) return DbType.SByte;
			if (type == typeof(System.Int16)) return DbType.Int16;
			if (type == typeof(System.UInt16)) return DbType.UInt16;
			if (type == typeof(System.Int32)) return DbType.Int32;
			if (type == typeof(System.UInt32)) return DbType.UInt32;
			if (type == typeof(System.Int64)) return DbType.Int64;
			if (type == typeof(System.UInt64)) return DbType.UInt64;
			if (type == typeof(System.Single)) return DbType.Single;
			if (type == typeof(System.Double)) return DbType.Double;
			if (type == typeof(System.Decimal)) return DbType.Decimal;
			if (type == typeof(System.DateTime)) return DbType.DateTime;
			if (type == typeof(System.Byte[])) return DbType.Binary;

			throw new NotSupportedException(string.Format("Conversion of System type '{0}' to a corresponding DbType is unhandled.", type));
		}

		/// <summary>
		/// Returns a corresponding <see cref="DbType"/> for a given native type.
		/// </summary>
		/// <param name="nativeType">The native type to convert into a corresponding <see cref="DbType"/>.</param>
		/// <param name="precision">The precision the data type supports.</param>
		/// <param name="scale">The scale the data type supports.</param>
		/// <returns>A corresponding <see cref="DbType"/>, if the type is supported; otherwise, <see cref="DbType.Object"/>.</returns>
		private static DbType GetDbType(string nativeType, int precision, int scale)
		{
		// Trimming and upper-casing make the lookup ignore case and surrounding spaces; names not
		// listed fall through to DbType.Object.
		switch(nativeType.Trim().ToUpper())
		{
			case "BFILE":
				return DbType.Object;
			case "IMAGE":
			case "BLOB":
				return DbType.Object;
			case "CHAR":
				return DbType.AnsiStringFixedLength;
			case "CLOB":
				return DbType.Object;
			case "DATETIME":
			case "DATE":
				return DbType.DateTime;
			case "BIT":
				return DbType.Boolean;
			case "FLOAT":
				return DbType.Single;
			case "DECIMAL":
				return DbType.Decimal;
			case "NUMBER":
				// A NUMBER with neither precision nor scale set maps to Decimal.
				if(scale == 0 && precision == 0) return DbType.Decimal;
				
				// With scale 0 the smallest integral type is picked by digit count: precision 3
				// gives Byte, 5 gives Int16, 10 gives Int32, 20 gives Int64, and 21 or more gives
				// Decimal.
				if(scale == 0)
				{
					if(precision < 4) return DbType.Byte;
					if(precision < 6) return DbType.Int16;
					if(precision < 11) return DbType.Int32;
					if(precision < 21) return DbType.Int64;
					if(precision >= 21) return DbType.Decimal;
				}
				else
				{
					// With a non-zero scale, precision below 9 gives Single, 9 through 16 gives
					// Double, and anything larger gives Decimal; precision 12 gives Double.
					if(precision < 9) return DbType.Single;
					if(precision < 17) return DbType.Double;
					
					return DbType.Decimal;
				}
				break;
			case "BIGINT":
				return DbType.Int64;
			case "INT":
			case "INTEGER":
				return DbType.Int32;
			case "UNSIGNED INTEGER":
				return DbType.Decimal;
			case "INTERVAL YEAR TO MONTH":
				return DbType.Int32;
			case "INTERVAL DAY TO SECOND":
				return DbType.Object;
			case "LONG":
				return DbType.AnsiString;
			case "LONG RAW":
				return DbType.Binary;
			case "NCHAR":
				return DbType.StringFixedLength;
			case "NCLOB":
				return DbType.Object;
			case "NVARCHAR2":
			case "NVARCHAR":
			case "NTEXT":
				return DbType.String;
			case "RAW":
				return DbType.Binary;
			case "REF CURSOR":
				return DbType.Object;
			case "ROWID":
				return DbType.AnsiString;
			case "TIMESTAMP":
				return DbType.DateTime;	// maps to DATETIME
			case "TIMESTAMP WITH LOCAL TIME ZONE":
				return DbType.DateTime;// maps to DATETIME
			case "TIMESTAMP WITH TIME ZONE":
				return DbType.DateTime;
			case "VARCHAR2":
			case "VARCHAR":
			case "TEXT":
				return DbType.AnsiString;
			case "BINARY_DOUBLE":
				return DbType.Decimal;
			case "BINARY_FLOAT":
				return DbType.Decimal;
			case "BINARY_INTEGER":
				return DbType.Decimal;
			case "PLS_INTEGER":
				return DbType.Decimal;
			case "COLLECTION":
				return DbType.String;
			case "UROWID":
				return DbType.String;
			case "XMLTYPE":
				return DbType.String;
		}
		// Fallback for every native type name not matched above.
		return DbType.Object;
	}

		#endregion

	}
}
