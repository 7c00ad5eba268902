/*
 * Runs the schema provider against sample.pdm in the working directory and checks what it returns:
 * tables and columns in file order, mapped column types, sizes and nullability, primary and
 * foreign keys, and the extended properties of the database, a table and a column. EditorTests
 * drives the connection-string dialog from a timer on an STA thread of its own and checks the
 * string left in ConnectionString. ExampleTests runs PdmExample.exe inside the test process with
 * console output captured, and checks its exit codes and printed lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SchemaExplorer;
using Xunit;

namespace PdmSchemaProvider.Tests
{
	// The host's calls on example/sample.pdm, a model written by hand in the shape the tool saves.
	public class ReadingTests
	{
		/// <summary>
		/// The path after pdmfilename= is relative, so sample.pdm must sit in the tests' working
		/// directory.
		/// </summary>
		private const string ConnectionString = "pdmfilename=sample.pdm";
		private readonly IDbSchemaProvider provider = new SchemaExplorer.PdmSchemaProvider();
		private readonly DatabaseSchema database = new DatabaseSchema("Shop");

		private TableSchema Table(string name)
		{
			return provider.GetTables(ConnectionString, database).Single(table => table.Name == name);
		}

		/// <summary>
		/// Single throws unless exactly one property has the name, so a missing or duplicated
		/// property also fails the test.
		/// </summary>
		private static object Value(IEnumerable<ExtendedProperty> properties, string name)
		{
			return properties.Single(property => property.Name == name).Value;
		}

		[Fact]
		public void ReadsTheModelNameAndItsTablesInFileOrder()
		{
			Assert.Equal("Shop", provider.GetDatabaseName(ConnectionString));
			Assert.Equal(new[] { "CUSTOMER", "ORDER_HEADER", "ORDER_LINE" }, provider.GetTables(ConnectionString, database).Select(table => table.Name));
		}

		[Fact]
		public void ReadsColumnsWithTheirTypesAndProperties()
		{
			var customer = provider.GetTableColumns(ConnectionString, Table("CUSTOMER"));
			Assert.Equal(new[] { "ID", "NAME", "STATUS" }, customer.Select(column => column.Name));
			// The identity flag comes back as a boxed bool, while the other column properties
			// checked below are strings.
			Assert.Equal(true, Value(customer[0].ExtendedProperties, "CS_IsIdentity"));
			Assert.False(customer[0].AllowDBNull);
			Assert.Equal(DbType.AnsiString, customer[1].DataType);
			Assert.Equal(100, customer[1].Size);
			Assert.Equal("true", Value(customer[1].ExtendedProperties, "FullTextSearch"));
			Assert.True(customer[2].AllowDBNull);
			Assert.Equal("CUSTOMER_STATUS", Value(customer[2].ExtendedProperties, "CSharpType"));
			Assert.Equal("Current status", Value(customer[2].ExtendedProperties, "CS_Description"));
			// A column that is not an identity and has no sequence gets neither property, rather
			// than one with an empty or false value.
			Assert.DoesNotContain(customer[2].ExtendedProperties, property => property.Name == "CS_IsIdentity" || property.Name == "Sequence");

			var order = provider.GetTableColumns(ConnectionString, Table("ORDER_HEADER"));
			Assert.Equal(DbType.Int32, order[1].DataType);
			Assert.Equal("SEQ_ORDER", Value(order[1].ExtendedProperties, "Sequence"));
			Assert.Equal(DbType.Double, order[2].DataType);
			Assert.Equal("NUMBER(12,2)", order[2].NativeType);
			Assert.Equal(12, order[2].Precision);
			Assert.Equal(2, order[2].Scale);
			Assert.Equal("0", Value(order[2].ExtendedProperties, "CS_Default"));

			var line = provider.GetTableColumns(ConnectionString, Table("ORDER_LINE"));
			Assert.Equal(DbType.String, line[2].DataType);
			Assert.Equal(DbType.DateTime, line[3].DataType);
		}

		[Fact]
		public void ReadsPrimaryKeysInKeyOrderAndNoneWhereTheTableHasNone()
		{
			Assert.Equal(new[] { "ORDER_NO", "CUSTOMER_ID" }, provider.GetTablePrimaryKey(ConnectionString, Table("ORDER_HEADER")).MemberColumns);
			// A table without a primary key gives null, not an empty key.
			Assert.Null(provider.GetTablePrimaryKey(ConnectionString, Table("ORDER_LINE")));
		}

		[Fact]
		public void ReadsForeignKeysOfTheChildTableOnly()
		{
			// Only the child table ORDER_LINE lists FK_LINE_ORDER. The parent ORDER_HEADER gets an
			// empty array below.
			var key = Assert.Single(provider.GetTableKeys(ConnectionString, Table("ORDER_LINE")));
			Assert.Equal("FK_LINE_ORDER", key.Name);
			Assert.Equal(new[] { "CUSTOMER_ID", "ORDER_NO" }, key.ForeignKeyMemberColumns);
			Assert.Equal(new[] { "CUSTOMER_ID", "ORDER_NO" }, key.PrimaryKeyMemberColumns);
			Assert.Equal("ORDER_LINE", key.ForeignKeyTable.Name);
			Assert.Equal("ORDER_HEADER", key.PrimaryKeyTable.Name);
			Assert.Empty(provider.GetTableKeys(ConnectionString, Table("ORDER_HEADER")));
		}

		[Fact]
		public void ReadsExtendedPropertiesOfDatabaseTableAndColumn()
		{
			var properties = provider.GetExtendedProperties(ConnectionString, database);
			// Only the extended object of stereotype Enum is listed, its two-line value whole.
			var member = Assert.Single((Dictionary<string, string>)Value(properties, "EnumMembers"));
			Assert.Equal("CUSTOMER_STATUS", member.Key);
			// The two lines are joined by a single LF, as XmlReader hands line breaks over.
			Assert.Equal("1=Active\n2=Closed", member.Value);
			Assert.Equal("Customer status", ((Dictionary<string, string>)Value(properties, "EnumDescriptions"))["CUSTOMER_STATUS"]);

			var customer = Table("CUSTOMER");
			properties = provider.GetExtendedProperties(ConnectionString, customer);
			// Table properties taken from the extended attributes are named Extension.Attribute,
			// the way ReadExtendedAttributes builds them.
			Assert.Equal("yes", Value(properties, "TitanExtension.Audit"));
			Assert.Equal("Sales", Value(properties, "Docs.Owner"));

			var name = provider.GetTableColumns(ConnectionString, customer)[1];
			properties = provider.GetExtendedProperties(ConnectionString, name);
			Assert.Equal("true", Value(properties, "TitanExtension.FullTextSearch"));
			// Raw model attributes are listed too, so the mandatory flag appears as its stored "1"
			// rather than as a bool.
			Assert.Equal("1", Value(properties, "Column.Mandatory"));
		}

		[Fact]
		public void GivesOtherKnownSchemaTypesNoPropertiesAndRejectsUnknownOnes()
		{
			// An IndexSchema is accepted and gets an empty array, while a SchemaObjectBase
			// subclass the provider does not know throws NotSupportedException.
			Assert.Empty(provider.GetExtendedProperties(ConnectionString, new IndexSchema(Table("CUSTOMER"), "IX")));
			Assert.Throws<NotSupportedException>(() => provider.GetExtendedProperties(ConnectionString, new OtherSchema()));
		}

		private class OtherSchema : SchemaObjectBase
		{
			public OtherSchema() : base("Other")
			{
			}
		}

		[Fact]
		public void AnEmptyConnectionStringThrowsAndAGoodOneStillLoads()
		{
			// ThrowsAny also accepts subclasses of ArgumentException. The next line checks that
			// the failure leaves the same provider able to load the file.
			Assert.ThrowsAny<ArgumentException>(() => provider.GetDatabaseName(""));
			Assert.Equal("Shop", provider.GetDatabaseName(ConnectionString));
		}
	}

	public class EditorTests
	{
		private readonly SchemaExplorer.PdmSchemaProvider provider = new SchemaExplorer.PdmSchemaProvider();

		// Shows the dialog on a thread of its own and answers it from a timer once it is open.
		private bool ShowEditor(string connectionString, string newPath, Func<ConnectionStringEditor, IButtonControl> button, out string shownPath)
		{
			// These are written on the dialog thread and read only after Join, which orders the
			// writes before the reads.
			bool result = false;
			string shown = null;
			var thread = new Thread(() =>
			{
				// A Windows Forms timer ticks on the thread that created it, through the message
				// loop that the modal dialog runs, so the tick can touch the form.
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (sender, e) =>
				{
					var editor = Application.OpenForms.OfType<ConnectionStringEditor>().FirstOrDefault();
					// Ticks that come before the form is shown do nothing, and the timer keeps
					// polling.
					if (editor == null || !editor.Visible) return;
					timer.Stop();
					shown = editor.textBox1.Text;
					editor.textBox1.Text = newPath;
					// PerformClick on the AcceptButton or CancelButton closes the modal dialog
					// with that button's DialogResult, which lets ShowEditor return.
					button(editor).PerformClick();
				};
				timer.Start();
				result = provider.ShowEditor(connectionString);
				timer.Dispose();
			});
			// The apartment state must be set before the thread starts.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			shownPath = shown;
			return result;
		}

		[Fact]
		public void OkSetsTheTypedPathAndCancelKeepsTheConnectionString()
		{
			string shown;
			Assert.True(ShowEditor("pdmfilename=/models/old.pdm", "/models/new.pdm", editor => editor.AcceptButton, out shown));
			// The dialog shows the path without the pdmfilename= prefix, and OK stores the typed
			// path back with the prefix.
			Assert.Equal("/models/old.pdm", shown);
			Assert.Equal("pdmfilename=/models/new.pdm", provider.ConnectionString);

			// Cancel returns false and keeps the string that OK stored earlier. An empty current
			// string shows an empty box.
			Assert.False(ShowEditor("", "/models/other.pdm", editor => editor.CancelButton, out shown));
			Assert.Equal("", shown);
			Assert.Equal("pdmfilename=/models/new.pdm", provider.ConnectionString);
		}
	}

	public class ExampleTests
	{
		private static int Run(string argument, out string output)
		{
			var writer = new StringWriter();
			// Both writers are kept so that the finally block can restore them even when the
			// program throws.
			var (standardOutput, standardError) = (Console.Out, Console.Error);
			Console.SetOut(writer);
			Console.SetError(writer);
			try
			{
				// ExecuteAssembly runs the program's Main in this process and returns its exit
				// code. Errors reach the same captured writer.
				return AppDomain.CurrentDomain.ExecuteAssembly("PdmExample.exe", new[] { argument });
			}
			finally
			{
				Console.SetOut(standardOutput);
				Console.SetError(standardError);
				output = writer.ToString();
			}
		}

		[Fact]
		public void PrintsTheWholeModelOrOneErrorLine()
		{
			string output;
			Assert.Equal(0, Run("sample.pdm", out output));
			Assert.Contains("Database: Shop", output);
			Assert.Contains("  EnumDescriptions[CUSTOMER_STATUS]=Customer status", output);
			Assert.Contains("  Column TOTAL: Double, NUMBER(12,2), size 0, precision 12, scale 2, null", output);
			Assert.Contains("  Primary key: none", output);
			Assert.Contains("  Key FK_LINE_ORDER, parent table ORDER_HEADER:\n    CUSTOMER_ID -> CUSTOMER_ID\n    ORDER_NO -> ORDER_NO", output);

			Assert.Equal(1, Run("", out output));
			// An empty connection string gives exit code 1 and exactly one line starting with
			// "Error: ", since Main folds the whole message onto one line.
			Assert.Single(output.Split('\n'), line => line.StartsWith("Error: "));
		}
	}
}
