/*
 * Reads an optional --edit flag and a connection string from the arguments, and lets the
 * provider's editor dialog replace the string when the flag is given and an editor is available.
 * It then prints the database name, its extended properties, and each table's columns, properties,
 * primary key and foreign keys, in the order the provider returns them. Any exception ends the run
 * with one line on standard error and exit code 1. Otherwise it returns 0, also when editing is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using SchemaExplorer;

namespace PdmExample
{
	/// <summary>
	/// 	Does the host's part: gets a connection string, then walks the model through the provider.
	/// 	Usage: PdmExample.exe [--edit] [connection string or .pdm path]
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Windows Forms dialogs, such as the one ShowEditor may open, need the calling thread to
		/// be a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static int Main(string[] args)
		{
			var arguments = new List<string>(args);
			// Remove drops the first "--edit" wherever it stands and reports whether it was there,
			// so the first argument left is the connection string.
			bool edit = arguments.Remove("--edit");
			string connectionString = arguments.Count > 0 ? arguments[0] : "";
			try
			{
				IDbSchemaProvider provider = new PdmSchemaProvider();
				// This is null when the provider has no editor, and the flag is then ignored.
				var editor = provider as IDbConnectionStringEditor;
				if (edit && editor != null && editor.EditorAvailable)
				{
					if (!editor.ShowEditor(connectionString))
					{
						Console.WriteLine("Editing cancelled.");
						return 0;
					}
					connectionString = editor.ConnectionString;
				}
				Print(provider, connectionString);
				return 0;
			}
			catch (Exception exception)
			{
				// One line, though an ArgumentException names its parameter on a second.
				Console.Error.WriteLine("Error: " + exception.Message.Replace(Environment.NewLine, " "));
				return 1;
			}
		}

		private static void Print(IDbSchemaProvider provider, string connectionString)
		{
			Console.WriteLine("Provider: " + provider.Name);
			var database = new DatabaseSchema(provider.GetDatabaseName(connectionString));
			Console.WriteLine("Database: " + database.Name);
			foreach (var property in provider.GetExtendedProperties(connectionString, database))
			{
				// Each database-level property value is cast to a string dictionary and printed
				// one entry per line. A value of another type throws and ends the run with exit
				// code 1.
				foreach (var entry in (Dictionary<string, string>)property.Value)
				{
					Console.WriteLine("  {0}[{1}]={2}", property.Name, entry.Key, entry.Value);
				}
			}

			foreach (var table in provider.GetTables(connectionString, database))
			{
				Console.WriteLine("Table " + table.Name);
				PrintProperties(provider.GetExtendedProperties(connectionString, table));
				foreach (var column in provider.GetTableColumns(connectionString, table))
				{
					Console.WriteLine("  Column {0}: {1}, {2}, size {3}, precision {4}, scale {5}, {6}", column.Name, column.DataType, column.NativeType, column.Size, column.Precision, column.Scale, column.AllowDBNull ? "null" : "not null");
					PrintProperties(column.ExtendedProperties);
					PrintProperties(provider.GetExtendedProperties(connectionString, column));
				}

				var primaryKey = provider.GetTablePrimaryKey(connectionString, table);
				Console.WriteLine("  Primary key: " + (primaryKey == null ? "none" : string.Join(", ", primaryKey.MemberColumns)));
				foreach (var key in provider.GetTableKeys(connectionString, table))
				{
					Console.WriteLine("  Key {0}, parent table {1}:", key.Name, key.PrimaryKeyTable.Name);
					// The i-th foreign column is paired with the i-th parent column.
					for (int i = 0; i < key.ForeignKeyMemberColumns.Length; i++)
					{
						Console.WriteLine("    {0} -> {1}", key.ForeignKeyMemberColumns[i], key.PrimaryKeyMemberColumns[i]);
					}
				}
			}
		}

		private static void PrintProperties(ExtendedProperty[] properties)
		{
			foreach (var property in properties)
			{
				Console.WriteLine("    {0}={1}", property.Name, property.Value);
			}
		}
	}
}
