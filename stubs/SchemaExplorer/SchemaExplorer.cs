// A stand-in for the host's SchemaExplorer API. The code-generation host that loads schema
// providers can't be had here, so this holds only what PdmSchemaProvider and the example use:
// each type keeps what its constructor is given, and nothing more.
using System;
using System.Data;

namespace SchemaExplorer
{
    public interface IDbSchemaProvider
    {
        string Name { get; }
        string Description { get; }
        ParameterSchema[] GetCommandParameters(string connectionString, CommandSchema command);
        CommandResultSchema[] GetCommandResultSchemas(string connectionString, CommandSchema command);
        string GetCommandText(string connectionString, CommandSchema command);
        CommandSchema[] GetCommands(string connectionString, DatabaseSchema database);
        string GetDatabaseName(string connectionString);
        ExtendedProperty[] GetExtendedProperties(string connectionString, SchemaObjectBase schemaObject);
        ColumnSchema[] GetTableColumns(string connectionString, TableSchema table);
        DataTable GetTableData(string connectionString, TableSchema table);
        IndexSchema[] GetTableIndexes(string connectionString, TableSchema table);
        TableKeySchema[] GetTableKeys(string connectionString, TableSchema table);
        PrimaryKeySchema GetTablePrimaryKey(string connectionString, TableSchema table);
        TableSchema[] GetTables(string connectionString, DatabaseSchema database);
        ViewColumnSchema[] GetViewColumns(string connectionString, ViewSchema view);
        DataTable GetViewData(string connectionString, ViewSchema view);
        string GetViewText(string connectionString, ViewSchema view);
        ViewSchema[] GetViews(string connectionString, DatabaseSchema database);
        void SetExtendedProperties(string connectionString, SchemaObjectBase schemaObject);
    }

    public interface IDbConnectionStringEditor
    {
        string ConnectionString { get; }
        bool EditorAvailable { get; }
        bool ShowEditor(string currentConnectionString);
    }

    public enum PropertyStateEnum
    {
        Normal,
        ReadOnly
    }

    public class ExtendedProperty
    {
        public ExtendedProperty(string name, object value, DbType dataType)
            : this(name, value, dataType, PropertyStateEnum.Normal)
        {
        }

        public ExtendedProperty(string name, object value, DbType dataType, PropertyStateEnum propertyState)
        {
            Name = name;
            Value = value;
            DataType = dataType;
            PropertyState = propertyState;
        }

        public string Name { get; }
        public object Value { get; }
        public DbType DataType { get; }
        public PropertyStateEnum PropertyState { get; }
    }

    public abstract class SchemaObjectBase
    {
        protected SchemaObjectBase(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DatabaseSchema : SchemaObjectBase
    {
        public DatabaseSchema(string name) : base(name)
        {
        }
    }

    public class TableSchema : SchemaObjectBase
    {
        public TableSchema(DatabaseSchema database, string name, string owner, DateTime dateCreated) : base(name)
        {
            Database = database;
            Owner = owner;
            DateCreated = dateCreated;
        }

        public DatabaseSchema Database { get; }
        public string Owner { get; }
        public DateTime DateCreated { get; }
    }

    public class ColumnSchema : SchemaObjectBase
    {
        public ColumnSchema(TableSchema table, string name, DbType dataType, string nativeType, int size, byte precision, int scale, bool allowDBNull, ExtendedProperty[] extendedProperties) : base(name)
        {
            Table = table;
            DataType = dataType;
            NativeType = nativeType;
            Size = size;
            Precision = precision;
            Scale = scale;
            AllowDBNull = allowDBNull;
            ExtendedProperties = extendedProperties;
        }

        public TableSchema Table { get; }
        public DbType DataType { get; }
        public string NativeType { get; }
        public int Size { get; }
        public byte Precision { get; }
        public int Scale { get; }
        public bool AllowDBNull { get; }
        public ExtendedProperty[] ExtendedProperties { get; }
    }

    public class PrimaryKeySchema : SchemaObjectBase
    {
        public PrimaryKeySchema(TableSchema table, string name, string[] memberColumns) : base(name)
        {
            Table = table;
            MemberColumns = memberColumns;
        }

        public TableSchema Table { get; }
        public string[] MemberColumns { get; }
    }

    public class TableKeySchema : SchemaObjectBase
    {
        // The key is given its tables by name, as the provider knows them, and holds them as tables.
        public TableKeySchema(DatabaseSchema database, string name, string[] foreignKeyMemberColumns, string foreignKeyTableOwner, string foreignKeyTable, string[] primaryKeyMemberColumns, string primaryKeyTableOwner, string primaryKeyTable) : base(name)
        {
            ForeignKeyMemberColumns = foreignKeyMemberColumns;
            ForeignKeyTable = new TableSchema(database, foreignKeyTable, foreignKeyTableOwner, default(DateTime));
            PrimaryKeyMemberColumns = primaryKeyMemberColumns;
            PrimaryKeyTable = new TableSchema(database, primaryKeyTable, primaryKeyTableOwner, default(DateTime));
        }

        public string[] ForeignKeyMemberColumns { get; }
        public TableSchema ForeignKeyTable { get; }
        public string[] PrimaryKeyMemberColumns { get; }
        public TableSchema PrimaryKeyTable { get; }
    }

    public class ViewSchema : SchemaObjectBase
    {
        public ViewSchema(string name, string owner) : base(name)
        {
            Owner = owner;
        }

        public string Owner { get; }
    }

    public class ViewColumnSchema : SchemaObjectBase
    {
        public ViewColumnSchema(ViewSchema view, string name) : base(name)
        {
            View = view;
        }

        public ViewSchema View { get; }
    }

    public class CommandSchema : SchemaObjectBase
    {
        public CommandSchema(string name, string owner) : base(name)
        {
            Owner = owner;
        }

        public string Owner { get; }
    }

    public class ParameterSchema : SchemaObjectBase
    {
        public ParameterSchema(CommandSchema command, string name) : base(name)
        {
            Command = command;
        }

        public CommandSchema Command { get; }
    }

    public class CommandResultSchema
    {
    }

    public class CommandResultColumnSchema : SchemaObjectBase
    {
        public CommandResultColumnSchema(CommandSchema command, string name) : base(name)
        {
            Command = command;
        }

        public CommandSchema Command { get; }
    }

    public class IndexSchema : SchemaObjectBase
    {
        public IndexSchema(TableSchema table, string name) : base(name)
        {
            Table = table;
        }

        public TableSchema Table { get; }
    }

    public class MemberColumnSchema : SchemaObjectBase
    {
        public MemberColumnSchema(TableSchema table, string name) : base(name)
        {
            Table = table;
        }

        public TableSchema Table { get; }
    }
}
