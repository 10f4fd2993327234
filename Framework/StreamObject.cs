/*
 * Wraps SQLite access for the framework. StreamContext opens one connection lazily from the
 * connection string named by DbName and runs parameterised commands on it, and SQLite errors come
 * back as StreamException. QueryRows walks a reader forward and sets an EOF flag. The connection
 * stays open until Close, so one StreamContext can serve several queries in sequence.
 */
using System;
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;
using Ixlelin.Framework.Util;

namespace Dot.StreamObject
{
	public class StreamException:Exception
	{
		public StreamException(string sMessage,Exception objInner):base(sMessage,objInner)
		{
		}
	}

	public class StreamContext
	{
		public string DbName;
		private SqliteConnection objConnection;

		public StreamContext(string sDbName)
		{
			DbName = sDbName;
		}

		internal IDataReader Reader(string sSQL,VContexts parameters)
		{
			try
			{
				if(objConnection==null)
				{
					// DbName selects a connectionStrings entry, and a missing entry raises
					// StreamException.
					ConnectionStringSettings objSettings = ConfigurationManager.ConnectionStrings[DbName];
					if(objSettings==null)
					{
						throw new StreamException("No database " + DbName,null);
					}
					objConnection = new SqliteConnection(objSettings.ConnectionString);
					objConnection.Open();
				}
				SqliteCommand objCommand = new SqliteCommand(sSQL,objConnection);
				foreach(var objParameter in parameters ?? new VContexts())
				{
					objCommand.Parameters.AddWithValue(objParameter.Key,objParameter.Value);
				}
				// The reader is returned still open. Execute and Fill dispose of it, while
				// QueryRows closes it at EOF or on Close.
				return objCommand.ExecuteReader();
			}
			catch(SqliteException cex)
			{
				throw new StreamException(cex.Message,cex);
			}
		}

		public int Execute(string sSQL,VContexts parameters)
		{
			using(IDataReader objReader = Reader(sSQL,parameters))
			{
				return objReader.RecordsAffected;
			}
		}

		public void Fill(DataTable objTable,string sSQL,VContexts parameters)
		{
			using(IDataReader objReader = Reader(sSQL,parameters))
			{
				objTable.Load(objReader);
			}
		}

		public void Close()
		{
			if(objConnection!=null)
			{
				objConnection.Close();
			}
		}
	}

	public class QueryRows
	{
		public string CommandText = "";
		public VContexts Parameters = new VContexts();
		public bool EOF = true;
		private StreamContext objTrans;
		private IDataReader objReader;

		public QueryRows(StreamContext objStreamContext)
		{
			objTrans = objStreamContext;
		}

		public void Open()
		{
			objReader = objTrans.Reader(CommandText,Parameters);
			// Open moves to the first row at once, so EOF is already true for an empty result and
			// getValue can be called right after Open.
			MoveNext();
		}

		public void MoveNext()
		{
			EOF = !objReader.Read();
			if(EOF==true)
			{
				// Reaching the end closes the reader, so a loop that runs until EOF needs no
				// Close.
				Close();
			}
		}

		public void Close()
		{
			objReader.Close();
		}

		public string getValue(string sName)
		{
			return Convert.ToString(objReader[sName]);
		}

		public int getInteger(string sName)
		{
			// An empty value or DBNull gives 0, since Convert.ToString turns DBNull into "". Other
			// text is converted, and non-numeric text throws FormatException.
			return getValue(sName)=="" ? 0 : Convert.ToInt32(objReader[sName]);
		}

		public bool getBoolean(string sName)
		{
			return getInteger(sName)!=0;
		}
	}
}
