/*
 * Loads the data that screens are built from, reading SQLite tables through StreamContext and
 * QueryRows: the row behind a live block, captions by language, document rights, tab and toolbar
 * labels, option lists, cached result tables and message texts. Classes with a Trans field query
 * through that caller-owned context and leave it open. XLiveManagement, ZZCaptions and XDataCache
 * open their own context from DbName and close it themselves. Captions fall back to the label id
 * when no row matches, so the tab and toolbar builders always get some text. XDataCache.Write
 * stores a table with its schema as XML, and Read rebuilds it by cache id and UID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Dot.StreamObject;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Util;

namespace Ixlelin.Framework.Business
{
	public class XLiveManagement
	{
		/// <summary>
		/// One shared instance per process, and DbName is a public field on it, so setting DbName
		/// changes the database for every caller of getInstance.
		/// </summary>
		private static XLiveManagement objInstance = new XLiveManagement();
		public string DbName = "";

		public static XLiveManagement getInstance()
		{
			return objInstance;
		}

		/// <summary>
		/// Returns the ZULIVEM row for the block as column name to value pairs, matched
		/// case-insensitively. No row gives an empty VContexts. With several rows, each later row
		/// overwrites the earlier values column by column, so the last row's values win.
		/// </summary>
		public VContexts this[string sLiveBlock]
		{
			get
			{
				DataTable objTable = new DataTable();
				StreamContext objTrans = new StreamContext(DbName);
				objTrans.Fill(objTable,"SELECT * FROM ZULIVEM WHERE LIVE_BLOCK = @LIVE_BLOCK",new VContexts{{"@LIVE_BLOCK",sLiveBlock}});
				objTrans.Close();
				VContexts objLive = new VContexts();
				foreach(DataRow objRow in objTable.Rows)
				{
					foreach(DataColumn objColumn in objTable.Columns)
					{
						objLive[objColumn.ColumnName] = objRow[objColumn];
					}
				}
				return objLive;
			}
		}

		public bool CheckValidRequest(string sLiveBlock)
		{
			// An unknown block gives "" from getValue, so this is true only when the client
			// address also reads as "".
			return this[sLiveBlock].getValue("IP_ADDRESS")==ZZGeneral.IPAddress();
		}
	}

	public class ZZCaptions
	{
		public string ZZLiveBlock = "", DbName = "", LOGON_LANG = "";
		/// <summary>
		/// Null until the first Caption call loads it, then kept for the life of this object, so
		/// LOGON_LANG must be set before that first call.
		/// </summary>
		private Dictionary<string,string> objCaptions;

		public void LoadCaption()
		{
			objCaptions = new Dictionary<string,string>();
			StreamContext objTrans = new StreamContext(DbName);
			QueryRows rs = new QueryRows(objTrans);
			// Rows for the empty language and for LOGON_LANG are both read, ordered by language,
			// so '' comes first. For the same UID and label, the language row therefore overwrites
			// the default: ('', 'Date') followed by ('en', 'Work order date') leaves the English
			// text.
			rs.CommandText = "SELECT UID_CODE,LABEL_ID,CAPTION FROM ZUCAPTM WHERE LOGON_LANG IN ('',@LOGON_LANG) ORDER BY LOGON_LANG";
			rs.Parameters["@LOGON_LANG"] = LOGON_LANG;
			rs.Open();
			while(!rs.EOF)
			{
				// The key is the UID and the label joined by a dot, which is the same form Caption
				// looks up.
				objCaptions[rs.getValue("UID_CODE") + "." + rs.getValue("LABEL_ID")] = rs.getValue("CAPTION");
				rs.MoveNext();
			}
			objTrans.Close();
		}

		public string Caption(string sUID,string sLabel)
		{
			string sCaption;
			if(objCaptions==null)
			{
				LoadCaption();
			}
			// A missing key returns the label id itself, so a label without a caption row still
			// renders as its id.
			return objCaptions.TryGetValue(sUID + "." + sLabel,out sCaption)==true ? sCaption : sLabel;
		}
	}

	public class ZZDocsPermission
	{
		public string ZZLiveBlock = "";
		public StreamContext Trans;

		/// <summary>
		/// True when at least one ZUDOCSM row matches all three codes. The explicit Close is what
		/// ends the reader when a row was found, because MoveNext only closes it at the end.
		/// </summary>
		public bool AccessRight(string sUID,string sLogonId,string sRight)
		{
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT 1 FROM ZUDOCSM WHERE UID_CODE = @UID_CODE AND LOGON_ID = @LOGON_ID AND RIGHT_CODE = @RIGHT_CODE";
			rs.Parameters = new VContexts{{"@UID_CODE",sUID},{"@LOGON_ID",sLogonId},{"@RIGHT_CODE",sRight}};
			rs.Open();
			bool bRight = !rs.EOF;
			rs.Close();
			return bRight;
		}
	}

	public class dbTab
	{
		public string ZZLiveBlock = "", LOGON_LANG = "", UID_CODE = "";
		public StreamContext Trans;
		public WebPanels Panels;

		/// <summary>
		/// Adds one panel caption per ZUTABSM row for UID_CODE, in ORDINAL order. Trans must be set
		/// first. The captions come from a fresh ZZCaptions on the same database name, which opens
		/// its own connection when the first row is read.
		/// </summary>
		public void Create()
		{
			Panels = new WebPanels();
			ZZCaptions objCaptions = new ZZCaptions();
			objCaptions.DbName = Trans.DbName;
			objCaptions.LOGON_LANG = LOGON_LANG;
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT LABEL_ID FROM ZUTABSM WHERE UID_CODE = @UID_CODE ORDER BY ORDINAL";
			rs.Parameters["@UID_CODE"] = UID_CODE;
			rs.Open();
			while(!rs.EOF)
			{
				Panels.Add(objCaptions.Caption(UID_CODE,rs.getValue("LABEL_ID")));
				rs.MoveNext();
			}
		}
	}

	public class dbToolbar
	{
		public string ZZLiveBlock = "", LOGON_LANG = "", BTNS_CODE = "", UID_CODE = "", ODTP_STATUS_CODE = "";
		public StreamContext Trans;
		public WebBTNS XWebBTNS;

		/// <summary>
		/// Each button is a two-item array with the caption first and the event code second, which
		/// is the shape WebBTNS.Render reads. Only rows matching both BTNS_CODE and
		/// ODTP_STATUS_CODE are used, so one toolbar code can show different buttons for each
		/// status.
		/// </summary>
		public void Process()
		{
			XWebBTNS = new WebBTNS();
			ZZCaptions objCaptions = new ZZCaptions();
			objCaptions.DbName = Trans.DbName;
			objCaptions.LOGON_LANG = LOGON_LANG;
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT EVENT_CODE,LABEL_ID FROM ZUBTNSM WHERE BTNS_CODE = @BTNS_CODE AND ODTP_STATUS_CODE = @ODTP_STATUS_CODE ORDER BY ORDINAL";
			rs.Parameters = new VContexts{{"@BTNS_CODE",BTNS_CODE},{"@ODTP_STATUS_CODE",ODTP_STATUS_CODE}};
			rs.Open();
			while(!rs.EOF)
			{
				XWebBTNS.Add(new string[]{objCaptions.Caption(UID_CODE,rs.getValue("LABEL_ID")),rs.getValue("EVENT_CODE")});
				rs.MoveNext();
			}
		}
	}

	public class XOption
	{
		public string ZZLiveBlock = "", UID_CODE = "", LOGON_LANG = "", OPT_CODE = "";
		public StreamContext Trans;
		public bool All_Opt;
		public VContexts Option;

		public void Process()
		{
			Option = new VContexts();
			// With All_Opt, an empty key and text are added before any database row, giving a
			// blank choice.
			if(All_Opt==true)
			{
				Option[""] = "";
			}
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT OPT_VALUE,OPT_TEXT FROM ZUOPTNM WHERE OPT_CODE = @OPT_CODE ORDER BY ORDINAL";
			rs.Parameters["@OPT_CODE"] = OPT_CODE;
			rs.Open();
			while(!rs.EOF)
			{
				// A repeated OPT_VALUE keeps the last text, and keys compare case-insensitively.
				Option[rs.getValue("OPT_VALUE")] = rs.getValue("OPT_TEXT");
				rs.MoveNext();
			}
		}
	}

	public class XDataCache
	{
		public string LOGON_CACHE = "", APP_PATH = "", ZZLOGON_ID = "", ZZLiveBlock = "", UID_CODE = "", IPAddress = "", DbName = "";
		public WXFLite CONTEXT;

		/// <summary>
		/// The schema is written with the data so Read can rebuild the column names and types.
		/// DataTable.WriteXml needs CONTEXT to have a TableName.
		/// </summary>
		public void Write()
		{
			StringWriter objXml = new StringWriter();
			CONTEXT.WriteXml(objXml,XmlWriteMode.WriteSchema);
			StreamContext objTrans = new StreamContext(DbName);
			// Every call inserts a new row, and Read finds it again by LOGON_CACHE and UID_CODE.
			objTrans.Execute("INSERT INTO ZZCACHEM (LOGON_CACHE,UID_CODE,LOGON_ID,IP_ADDRESS,CONTEXT) VALUES (@LOGON_CACHE,@UID_CODE,@LOGON_ID,@IP_ADDRESS,@CONTEXT)",
				new VContexts{{"@LOGON_CACHE",LOGON_CACHE},{"@UID_CODE",UID_CODE},{"@LOGON_ID",ZZLOGON_ID},{"@IP_ADDRESS",IPAddress},{"@CONTEXT",objXml.ToString()}});
			objTrans.Close();
		}

		public void Read()
		{
			StreamContext objTrans = new StreamContext(DbName);
			QueryRows rs = new QueryRows(objTrans);
			rs.CommandText = "SELECT CONTEXT FROM ZZCACHEM WHERE LOGON_CACHE = @LOGON_CACHE AND UID_CODE = @UID_CODE";
			rs.Parameters = new VContexts{{"@LOGON_CACHE",LOGON_CACHE},{"@UID_CODE",UID_CODE}};
			rs.Open();
			// With no row, the reader is already closed by MoveNext, so only the connection is
			// closed before throwing with the cache id and UID as Logistic and Refx.
			if(rs.EOF==true)
			{
				objTrans.Close();
				throw new LogisticException("lbl_NoCache",LOGON_CACHE,UID_CODE);
			}
			CONTEXT = new WXFLite();
			// Only the first matching row is read.
			CONTEXT.ReadXml(new StringReader(rs.getValue("CONTEXT")));
			rs.Close();
			objTrans.Close();
		}
	}

	public class MessageInfo
	{
		public string DbName = "", ZZLiveBlock = "";
		public StreamContext Trans;

		public string XMessageInfo(string sUID,string sName,string sLogistic,string sRefx)
		{
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT MESSAGE_TEXT FROM ZUMSGSM WHERE MESSAGE_ID = @MESSAGE_ID";
			rs.Parameters["@MESSAGE_ID"] = sName;
			rs.Open();
			// MESSAGE_TEXT is a format string in which {0} takes sLogistic and {1} takes sRefx:
			// 'No cache {0} for {1}' with 'abc' and 'UID1' gives 'No cache abc for UID1'. With no
			// row, the message id itself is returned.
			string sMessage = rs.EOF==true ? sName : string.Format(rs.getValue("MESSAGE_TEXT"),sLogistic,sRefx);
			rs.Close();
			return sMessage;
		}
	}
}
