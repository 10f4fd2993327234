/*
 * Writes the HTML of a screen as strings. WebField subclasses each write a caption cell and an
 * input, and XForm holds these fields and fills their Text from the request. Window assembles
 * messages, panels, toolbar, form, result grid, hidden status values and a script block into one
 * page, and needs WindowsStatus set before Render. WebCells.Process must run before its Render so
 * that headers and page counts exist; it reads the page number back from the hidden field Render
 * wrote last time. PrintableDocumentHandler returns a file under Temp or builds an export from a
 * cached table, and BrowserHandler lists the distinct values of a column that match a prefix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Dot.StreamObject;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;

namespace Ixlelin.Framework.UI
{
	public class WebField
	{
		public string Name = "", Text = "", Caption = "", STATUS_CODE = "";
		public int Length, Height, Decimal_Point, COLSPAN, ROWSPAN, Index;
		public bool Compulsory, NEW_LINE, NEW_CELL, LINE_REVEAL;

		internal static string Enc(string sText)
		{
			// The ampersand is replaced first so that the entities added afterwards are not
			// escaped twice. Single quotes are left as they are, which is why the attributes in
			// this file use double quotes.
			return sText.Replace("&","&amp;").Replace("<","&lt;").Replace(">","&gt;").Replace("\"","&quot;");
		}

		protected string Input(string sType,string sValue,string sExtra)
		{
			// Name is written as both name and id, so the posted key and the element id match.
			// Length becomes size and Index becomes tabindex.
			return "<input type=\"" + sType + "\" name=\"" + Enc(Name) + "\" id=\"" + Enc(Name) + "\" value=\"" + Enc(sValue) + "\" size=\"" + Length + "\" tabindex=\"" + Index + "\"" + sExtra + ">";
		}

		protected virtual string Field()
		{
			return Enc(Text);
		}

		public virtual void Render(TextWriter objWriter)
		{
			if(NEW_LINE==true)
			{
				objWriter.Write("</tr><tr>");
			}
			// NEW_LINE closes the current table row first. COLSPAN and ROWSPAN below 1, including
			// the default 0, are written as 1. A compulsory field gets a star after its caption,
			// so 'Plant' becomes 'Plant*'.
			objWriter.Write("<td>" + Enc(Caption) + (Compulsory==true ? "*" : "") + "</td><td colspan=\"" + Math.Max(1,COLSPAN) + "\" rowspan=\"" + Math.Max(1,ROWSPAN) + "\">" + Field() + "</td>");
		}
	}

	public class WebTextBox:WebField
	{
		public WebBrowser Browser;
		public string OnBlurEvents = "", UGET_CODE = "";

		protected override string Field()
		{
			// onblur is added only when events are set, and a Browser appends its lookup link
			// after the input.
			return Input("text",Text,OnBlurEvents=="" ? "" : " onblur=\"" + Enc(OnBlurEvents) + "\"") + (Browser==null ? "" : Browser.Link(Name));
		}
	}

	public class WebDateBox:WebField
	{
		protected override string Field()
		{
			return Input("date",Text,"");
		}
	}

	public class WebDigitBox:WebField
	{
		protected override string Field()
		{
			// The step is ten to the power of minus Decimal_Point, written with the invariant
			// culture so the decimal mark is a dot: 2 decimals give 0.01 and 0 give 1.
			return Input("number",Text," step=\"" + Math.Pow(10,-Decimal_Point).ToString(CultureInfo.InvariantCulture) + "\"");
		}
	}

	public class WebCheckBox:WebField
	{
		protected override string Field()
		{
			// The box always posts 1 when ticked, and it is drawn checked only when Text is
			// exactly "1".
			return Input("checkbox","1",Text=="1" ? " checked" : "");
		}
	}

	public class WebOption:WebField
	{
		public VContexts Option = new VContexts();

		protected override string Field()
		{
			StringBuilder sb = new StringBuilder("<select name=\"" + Enc(Name) + "\" id=\"" + Enc(Name) + "\" tabindex=\"" + Index + "\">");
			foreach(KeyValuePair<string,object> objOption in Option)
			{
				// The option whose key equals Text is marked selected. This test is
				// case-sensitive, unlike lookups in VContexts.
				sb.Append("<option value=\"" + Enc(objOption.Key) + "\"" + (objOption.Key==Text ? " selected" : "") + ">" + Enc(Convert.ToString(objOption.Value)) + "</option>");
			}
			return sb.Append("</select>").ToString();
		}
	}

	public class WebHideBox:WebField
	{
		public override void Render(TextWriter objWriter)
		{
			// A hidden field writes only its input, with no caption and no td cells, so it takes
			// no place in the grid.
			objWriter.Write(Input("hidden",Text,""));
		}
	}

	public class WebCaption:WebField
	{
	}

	public class WebBrowser
	{
		public string UGET_CODE = "", Data_Viewer = "", ACTIVE_FIELD = "";

		public string Link(string sField)
		{
			// The onclick passes ACTIVE_FIELD and the target field in single quotes to ZZBrowser,
			// and the whole call is HTML-encoded to fit the attribute.
			return "<a href=\"#\" onclick=\"" + WebField.Enc("ZZBrowser('" + ACTIVE_FIELD + "','" + sField + "')") + "\">...</a>";
		}
	}

	public class XForm
	{
		public string ZZLiveBlock = "", UID_CODE = "", LOGON_LANG = "";
		public StreamContext Trans;
		private List<WebField> objFields = new List<WebField>();
		/// <summary>
		/// Caption-only fields, drawn in their own row above the input fields.
		/// </summary>
		private List<WebField> objAuthFields = new List<WebField>();
		private StringBuilder objFuns = new StringBuilder();

		public void AddObject(WebField objField)
		{
			objFields.Add(objField);
		}

		public void AuthObject(WebCaption objCaption)
		{
			objAuthFields.Add(objCaption);
		}

		public void AddXFuns(VContexts objParam)
		{
			// Only a BTN_ATVT_CODE of 'javascript' attaches XEVENT_CODE as onclick. Other buttons
			// are written with no handler.
			string sOnClick = objParam.getValue("BTN_ATVT_CODE")=="javascript" ? " onclick=\"" + WebField.Enc(objParam.getValue("XEVENT_CODE")) + "\"" : "";
			objFuns.Append("<input type=\"button\" id=\"" + WebField.Enc(objParam.getValue("BUTTON_ID")) + "\" value=\"" + WebField.Enc(objParam.getValue("Caption")) + "\"" + sOnClick + ">");
		}

		public void OnInit(HttpContext objHttpContext)
		{
			foreach(WebField objField in objFields)
			{
				// A value in the request replaces Text, and a present but empty value clears it. A
				// field that is absent from the request keeps the Text it was built with.
				objField.Text = objHttpContext.Request[objField.Name] ?? objField.Text;
			}
		}

		public void Render(TextWriter objWriter)
		{
			objWriter.Write("<table><tr>");
			// Auth captions and input fields share one table. Each Render writes td cells, and
			// rows are split by the tags here and by NEW_LINE fields.
			objAuthFields.ForEach(objField => objField.Render(objWriter));
			objWriter.Write("</tr><tr>");
			objFields.ForEach(objField => objField.Render(objWriter));
			objWriter.Write("</tr></table>" + objFuns);
		}
	}

	public class XStatus
	{
		private HttpRequest objRequest;
		private VContexts objValues = new VContexts();

		public void OnInit(HttpContext objHttpContext)
		{
			objRequest = objHttpContext.Request;
		}

		/// <summary>
		/// The first read copies the request value, or "" if there is none, into objValues. Every
		/// name that is read or set is therefore written back by CodeBlock as a hidden field and
		/// comes back on the next post.
		/// </summary>
		public string this[string sName]
		{
			get
			{
				if(objValues.ContainsKey(sName)==false)
				{
					objValues[sName] = objRequest[sName] ?? "";
				}
				return objValues.getValue(sName);
			}
			set
			{
				objValues[sName] = value;
			}
		}

		public void CodeBlock(TextWriter objWriter)
		{
			foreach(KeyValuePair<string,object> objValue in objValues)
			{
				objWriter.Write("<input type=\"hidden\" name=\"" + WebField.Enc(objValue.Key) + "\" value=\"" + WebField.Enc(Convert.ToString(objValue.Value)) + "\">");
			}
		}
	}

	public class Window
	{
		public string ZZLiveBlock = "", DbName = "", UID_CODE = "", LOGON_LANG = "", APP_PATH = "", Template = "", VIEW_STATUS_CODE = "", Java_Script = "";
		public StreamContext Trans;
		public XStatus WindowsStatus;
		private StringBuilder objMessages = new StringBuilder();
		private WebPanels objPanels;
		private WebBTNS objToolBar;
		private XForm objForm;
		private WebCells objCells;

		public void MessageBox(string sText)
		{
			objMessages.Append("<div class=\"ZZMessage\">" + WebField.Enc(sText) + "</div>");
		}

		public void AddPanels(WebPanels objWebPanels)
		{
			objPanels = objWebPanels;
		}

		public void AddToolBar(WebBTNS objWebBTNS)
		{
			objToolBar = objWebBTNS;
		}

		public void AddWebForm(XForm objXForm)
		{
			objForm = objXForm;
		}

		public void AddWxfPanel(WebCells objWebCells)
		{
			objCells = objWebCells;
		}

		public void OnInit(HttpContext objHttpContext)
		{
			if(objForm!=null)
			{
				objForm.OnInit(objHttpContext);
			}
		}

		public void Render(TextWriter objWriter)
		{
			// objMessages already holds encoded HTML built by MessageBox, so it is inserted as it
			// stands. UID_CODE is the page title.
			objWriter.Write("<html><head><title>" + WebField.Enc(UID_CODE) + "</title><script src=\"../js/Ixlelin.js\"></script></head><body><form name=\"frmGlobal\" id=\"frmGlobal\" method=\"post\">" + objMessages);
			if(objPanels!=null)
			{
				objPanels.Render(objWriter);
			}
			if(objToolBar!=null)
			{
				objToolBar.Render(objWriter);
			}
			if(objForm!=null)
			{
				objForm.Render(objWriter);
			}
			if(objCells!=null)
			{
				objCells.Render(objWriter);
			}
			// Status fields are written inside the form so they are posted back. The script comes
			// after the form, so the form elements already exist when it runs.
			WindowsStatus.CodeBlock(objWriter);
			objWriter.Write("</form>");
			CodeBlock(objWriter);
			objWriter.Write("</body></html>");
		}

		public void CodeBlock(TextWriter objWriter)
		{
			// Java_Script is written without encoding, so it must already be valid script text.
			objWriter.Write("<script>" + Java_Script + "</script>");
		}
	}

	public class WebPanels:List<string>
	{
		public void Render(TextWriter objWriter)
		{
			ForEach(sCaption => objWriter.Write("<div class=\"ZZPanel\">" + WebField.Enc(sCaption) + "</div>"));
		}
	}

	public class WebBTNS:List<string[]>
	{
		public void Render(TextWriter objWriter)
		{
			// Item 0 is the caption and item 1 is the event code passed to ZZEvent, matching what
			// dbToolbar.Process adds.
			ForEach(objButton => objWriter.Write("<input type=\"button\" value=\"" + WebField.Enc(objButton[0]) + "\" onclick=\"" + WebField.Enc("ZZEvent('" + objButton[1] + "')") + "\">"));
		}
	}

	public class WebCells
	{
		public string Name = "", ZZLiveBlock = "", DbName = "", LOGON_LANG = "", LOGON_CACHE = "", OperationMode = "", STATUS_CODE = "", VIEW_STATUS_CODE = "";
		public WXFLite WXFLite;
		public StreamContext Trans;
		public bool CHECKBOX, PickUp, AsyncWxfPage, Wxf_LLViewer;
		public int PageSize;
		private int iPage, iPages;
		private List<string> objHeaders = new List<string>();

		public void Process()
		{
			if(WXFLite==null)
			{
				return;
			}
			// The page comes from the hidden Name_PAGE field written by Render. Missing or
			// non-numeric text leaves 0, which the clamp below raises to 1.
			int.TryParse(ZZGeneral.XRequest(Name + "_PAGE"),out iPage);
			// Rounds up with a minimum of one page: 23 rows at a PageSize of 20 give (23+19)/20 =
			// 2 pages, and 0 rows give 1. PageSize must be above 0.
			iPages = Math.Max(1,(WXFLite.RecordCount + PageSize - 1) / PageSize);
			// A requested page 5 of 2 becomes 2, and a requested page 0 becomes 1.
			iPage = Math.Max(1,Math.Min(iPage,iPages));
			ZZCaptions objCaptions = new ZZCaptions();
			objCaptions.DbName = DbName;
			objCaptions.LOGON_LANG = LOGON_LANG;
			foreach(DataColumn objColumn in WXFLite.Columns)
			{
				// Headers are captions looked up with the grid Name as the UID, falling back to
				// the column name.
				objHeaders.Add(objCaptions.Caption(Name,objColumn.ColumnName));
			}
		}

		public void Render(TextWriter objWriter)
		{
			if(WXFLite==null)
			{
				return;
			}
			objWriter.Write("<table id=\"" + WebField.Enc(Name) + "\"><tr>");
			objHeaders.ForEach(sHeader => objWriter.Write("<th>" + WebField.Enc(sHeader) + "</th>"));
			objWriter.Write("</tr>");
			// Page 2 of 23 rows at size 20 covers rows 20 to 22, because the Min keeps the last
			// page short.
			for(int i = (iPage - 1) * PageSize;i < Math.Min(iPage * PageSize,WXFLite.RecordCount);i++)
			{
				objWriter.Write("<tr>");
				foreach(object objItem in WXFLite.Rows[i].ItemArray)
				{
					objWriter.Write("<td>" + WebField.Enc(Convert.ToString(objItem)) + "</td>");
				}
				objWriter.Write("</tr>");
			}
			objWriter.Write("</table>");
			for(int i = 1;i <= iPages;i++)
			{
				// The current page is plain text, and every other page is a link that calls ZZPage
				// with the grid name and page number.
				objWriter.Write(i==iPage ? " " + i : " <a href=\"#\" onclick=\"" + WebField.Enc("ZZPage('" + Name + "'," + i + ")") + "\">" + i + "</a>");
			}
			// Writes the page number back so the next post delivers it to Process as Name_PAGE.
			objWriter.Write("<input type=\"hidden\" name=\"" + WebField.Enc(Name) + "_PAGE\" value=\"" + iPage + "\">");
		}
	}

	public class WebDocViewer
	{
		public string FileUrl = "";

		public void Render(TextWriter objWriter)
		{
			objWriter.Write("<iframe src=\"" + WebField.Enc(FileUrl) + "\" width=\"100%\" height=\"100%\"></iframe>");
		}
	}

	public class PrintableDocumentHandler:IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext objHttpContext)
		{
			HttpResponse objResponse = objHttpContext.Response;
			string sAppPath = objHttpContext.Request.PhysicalApplicationPath;
			string sFileUrl = ZZGeneral.XRequest("Txt_FileURL");
			if(sFileUrl!="")
			{
				// Backslashes become slashes and GetFullPath resolves any .. segments, so the
				// prefix test runs on the final path. A value like Temp/../web.config resolves
				// outside Temp and gets 403, and so does a missing file.
				string sPath = Path.GetFullPath(sFileUrl.Replace('\\','/'));
				if(sPath.StartsWith(sAppPath + "Temp/")==false || File.Exists(sPath)==false)
				{
					objResponse.StatusCode = 403;
					return;
				}
				objResponse.ContentType = "text/html";
				objResponse.WriteFile(sPath);
				return;
			}
			string sUID = ZZGeneral.XRequest("Txt_UID_CODE");
			XDataCache objXDataCache = new XDataCache();
			objXDataCache.LOGON_CACHE = ZZGeneral.XRequest("Txt_LOGON_CACHE");
			objXDataCache.UID_CODE = sUID;
			objXDataCache.DbName = ZZGeneral.DbName();
			objXDataCache.APP_PATH = sAppPath;
			objXDataCache.Read();
			// The settings file holds add entries with key and value. The
			// lnk_DefaultPrintableDocument value is the key, and the class name it maps to also
			// names the dll under System\Extensions.
			VContexts objSettings = new VContexts(ZZGeneral.ReadStream(sAppPath + "cfg\\PrintableDocument.xml").ToString());
			string sClassAdapter = objSettings.getValue(ZZGeneral.XRequest("lnk_DefaultPrintableDocument"));
			// The assembly is loaded from its bytes and the type is created by the same name. That
			// type must derive from PrintableDocument.
			PrintableDocument objPrintableDocument = (PrintableDocument)Util.Util.ReadAssembly(sAppPath + "System\\Extensions\\" + sClassAdapter + ".dll").CreateInstance(sClassAdapter);
			objPrintableDocument.LOGON_LANG = ZZGeneral.XRequest("l");
			objPrintableDocument.UID_CODE = sUID;
			objPrintableDocument.APP_PATH = sAppPath;
			objPrintableDocument.Template = sAppPath + "Layouts\\Default\\" + sUID + ".lst";
			// The table cached by the screen's search becomes the document data. After Execute,
			// FileUrl must name the file it produced, which is sent back as an Excel attachment.
			objPrintableDocument.WXFLite = objXDataCache.CONTEXT;
			objPrintableDocument.Execute();
			objResponse.ContentType = "application/vnd.ms-excel";
			objResponse.AddHeader("Content-Disposition","attachment; filename=" + sUID + ".xls");
			objResponse.WriteFile(objPrintableDocument.FileUrl);
		}
	}

	public class BrowserHandler:IHttpHandler
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext objHttpContext)
		{
			string sActiveField = ZZGeneral.XRequest("ACTIVE_FIELD");
			// Both names are formatted into the SQL text below, so ACTIVE_FIELD must be exactly
			// two runs of word characters joined by one dot. Anything else gets 400.
			if(Regex.IsMatch(sActiveField,@"^\w+\.\w+\z")==false)
			{
				objHttpContext.Response.StatusCode = 400;
				return;
			}
			// Txt_FIELD and each value are encoded as JavaScript strings and then HTML-encoded,
			// because they sit in a quoted call inside an onclick attribute.
			string sField = HttpUtility.JavaScriptStringEncode(ZZGeneral.XRequest("Txt_FIELD"));
			StreamContext objTrans = new StreamContext(ZZGeneral.DbName());
			QueryRows rs = new QueryRows(objTrans);
			// Split gives the table to {0} and the column to {1}. The prefix test compares the
			// first length(@VALUE) characters, so 'FG' matches both FG-100 and FG-200 while 'FG-2'
			// matches only FG-200. An empty value matches every row.
			rs.CommandText = string.Format("SELECT DISTINCT {1} AS ZZVALUE FROM {0} WHERE substr({1},1,length(@VALUE)) = @VALUE ORDER BY 1",sActiveField.Split('.'));
			rs.Parameters["@VALUE"] = ZZGeneral.XRequest("Txt_Value");
			rs.Open();
			TextWriter objWriter = objHttpContext.Response.Output;
			objWriter.Write("<html><head><script src=\"../js/Ixlelin.js\"></script></head><body>");
			while(!rs.EOF)
			{
				string sValue = rs.getValue("ZZVALUE");
				objWriter.Write("<div><a href=\"#\" onclick=\"" + WebField.Enc("ZZPick('" + sField + "','" + HttpUtility.JavaScriptStringEncode(sValue) + "')") + "\">" + WebField.Enc(sValue) + "</a></div>");
				rs.MoveNext();
			}
			objTrans.Close();
			objWriter.Write("</body></html>");
		}
	}
}
