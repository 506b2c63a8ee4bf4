using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace NeoConnection
{
	/// <summary>
	/// Allows bulk data upload to the database
	/// </summary>
	public class BulkImport
	{
		public bool Silent { get; set; }
		private SqlBulkCopy bulkCopy = null;
		private SqlConnection connection = null;
		private SqlTransaction transaction = null;
		private DataTable dataTable = null;
		private int batchSize = 100000;
		private int timeout = 1200;
		/// <summary>
		/// Gets or sets the destination table to write the data to
		/// </summary>
		public string DestinationTableName { get; set; }
		List<NeoFieldDefinition> dataFields;

		/// <summary>
		/// Gets or sets the batch size, the number of records to process at a time
		/// </summary>
		public int BatchSize
		{
			get
			{
				return batchSize;
			} 
			set 
			{ 
				batchSize = value; 
			} 
		}

		/// <summary>
		/// The maximium time to wait before generating a sql timeout error condition
		/// </summary>
		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		/// <summary>
		/// The connection string
		/// </summary>
		public string ConnectionString { get; set; }

		/// <summary>
		/// Contains the last error text
		/// </summary>
		public string LastError { get; set; }

		/// <summary>
		/// Gets the sql connection object
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				// The connection is opened once and reused for every batch, so all inserts share
				// one transaction.
				if (connection == null || connection.State == ConnectionState.Closed)
				{
					try
					{
						connection = new SqlConnection(ConnectionString);
						connection.Open();
					}
					catch (Exception e)
					{
						// On failure the field holds an unopened connection, which the next read
						// tries to open again.
						if (!Silent)
							MessageBox.Show(LastError = string.Format("Failed to connect to the database: {0}", e.Message));
					}
				}

				return connection;
			}
			set
			{
				connection = value;
			}
		}

		/// <summary>
		/// Gets the datatable object containing the records to insert
		/// </summary>
		public DataTable TableData
		{
			get
			{
				return dataTable;
			}
			set
			{
				dataTable = value;
			}
		}

		/// <summary>
		/// Gets the sql bulk copy object
		/// </summary>
		public SqlBulkCopy BulkCopy
		{
			get
			{
				if (bulkCopy == null)
				{
					// One transaction is started on first use and kept across InsertData calls
					// until EndTransaction commits or rolls it back.
					if (transaction == null)
					{
						transaction = Connection.BeginTransaction("BulkTransaction");
					}
					SqlBulkCopyOptions options = SqlBulkCopyOptions.FireTriggers;

					bulkCopy = new SqlBulkCopy(Connection, options, transaction);
					// Brackets the name with closing brackets doubled, so "a]b" becomes "[a]]b]";
					// a schema-qualified "dbo.T" becomes the single name "[dbo.T]".
					var encodedName = DestinationTableName.Replace("]", "]]");
					bulkCopy.DestinationTableName = "[" + encodedName + "]";
					// Settings are read only when the copier is built; changing BatchSize or
					// Timeout later affects only the next copier.
					bulkCopy.BatchSize = batchSize;
					bulkCopy.BulkCopyTimeout = timeout;
				}
				return bulkCopy;
			}
			set
			{
				bulkCopy = value;
			}
		}

		/// <summary>
		/// Create the DataTable used to hold the table field data
		/// </summary>
		/// <param name="fields">The list of fields to copy</param>
		public void CreateDataTable(List<NeoFieldDefinition> fields)
		{
			dataFields = fields;
			TableData = new DataTable();
			for (int i = 0; i < fields.Count; ++i)
			{
				// Only Double, Text, Date, Integer, Long and Boolean have distinct CLR types; any
				// other field type becomes a string column.
				TableData.Columns.Add(fields[i].Name, GetObjectType(fields[i].Type));
			}
		}

		/// <summary>
		/// Create the column mapping for the copy data
		/// </summary>
		/// <param name="fields">The list of fields to copy</param>
		public void UpdateDataTable(List<NeoFieldDefinition> fields)
		{
			BulkCopy.ColumnMappings.Clear();
			for (int i = 0; i < fields.Count; ++i)
			{
				// Source and destination column names must match exactly.
				SqlBulkCopyColumnMapping map = new SqlBulkCopyColumnMapping(fields[i].Name, fields[i].Name);
				BulkCopy.ColumnMappings.Add(map);
			}
		}

		/// <summary>
		/// Converts from the Neo field type to a CLR type
		/// </summary>
		/// <param name="ltype"></param>
		/// <returns></returns>
		public Type GetObjectType(ElementType ltype)
		{
			switch (ltype)
			{
				case ElementType.Double:
					return typeof(double);
				case ElementType.Text:
					return typeof(string);
				case ElementType.Date:
					return typeof(DateTime);
				case ElementType.Integer:
					return typeof(int);
				case ElementType.Long:
					return typeof(long);
				case ElementType.Boolean:
					return typeof(bool);
				default:
					return typeof(string);
			}
		}

		/// <summary>
		/// Return a field value based on type
		/// </summary>
		/// <param name="ltype">Input data type</param>
		/// <param name="val">Input value</param>
		/// <returns>Converted value</returns>
		public object GetFieldValue(ElementType ltype, object val)
		{
			if (val == null)
				return null;
			switch (ltype)
			{
				case ElementType.Double:
					// These are unboxing casts: the boxed value must already be exactly the target
					// type, so a boxed int passed as Double throws InvalidCastException.
					return (double)val;
				case ElementType.Text:
					return (string)val;
				case ElementType.Date:
					return (DateTime)val;
				case ElementType.Integer:
					return (int)val;
				case ElementType.Long:
					return (long)val;
				case ElementType.Boolean:
					return (bool)val;
				default:
					return (string)val;
			}
		}

		/// <summary>
		/// Insert data into the destination table
		/// </summary>
		/// <param name="destination">The destination table name</param>
		/// <param name="fields">The list of data fields</param>
		/// <param name="insertData">The data to insert</param>
		/// <returns>True if successful</returns>
		public bool InsertData(string destination, List<NeoFieldDefinition> fields, DataTable insertData)
		{
			try
			{
				// Forces a new copier per call so it picks up the current destination, batch size
				// and timeout while staying in the shared transaction.
				bulkCopy?.Close();
				bulkCopy = null;
				if (DestinationTableName != destination)
				{
					DestinationTableName = destination;
					CreateDataTable(fields);
				}

				// The supplied table replaces the one just built, so insertData must already carry
				// columns named like fields.
				TableData = insertData;
				// Update columns mappings
				UpdateDataTable(fields);

				// Write to the database
				BulkCopy.WriteToServer(TableData);
				return true;
			}
			catch (Exception e)
			{
				// Errors are recorded without a message box, even when Silent is false; the
				// transaction stays open for EndTransaction.
				LastError = string.Format("Insert failed: {0}", e.Message);
			}
			return false;
		}

		/// <summary>
		/// Call to complete the write operation and commit records to the database
		/// </summary>
		public bool EndTransaction(bool commit)
		{
			try
			{
				// Throws if no insert ever started a transaction; the catch then records the error,
				// drops the transaction and returns false.
				if (commit)
					transaction.Commit();
				else
					transaction.Rollback();

				if (dataTable != null)
					dataTable.Clear();
				bulkCopy?.Close();
				bulkCopy = null;
				// Clearing these lets the next insert start a fresh transaction; the connection
				// stays open for reuse.
				transaction = null;
				dataTable = null;
				return true;
			}
			catch (Exception e)
			{
				// A transaction that failed to end cannot be used again; the next insert starts a new one.
				LastError = string.Format("End transaction failed: {0}", e.Message);
				transaction = null;
			}
			return false;
		}
	}
}
