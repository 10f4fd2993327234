/*
 * Builds a read-only query page. OnInit checks the session, the request and the access right, then
 * lays out a search form from the active ZUPRGDTM rows for this screen code, plus a result grid
 * bound to QID22009A. Process calls base.Process only when OnInit left cAUTH_CODE at 0, and shows
 * any exception as a message box. OnSearch and OnPreview run the business object and write its
 * result to an XDataCache under a fresh key, which the grid, the hidden box and an Excel export
 * button then share; OnPreview also runs a printable-document adapter to produce a file. Render
 * either writes a bare document-viewer page or renders the full window.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Dot.StreamObject;
using Ixlelin.Framework;
using Ixlelin.Framework.UI;
using Ixlelin.Framework.Business;
using Ixlelin.Framework.Util;
using System.Web.UI;
using System.Text;
using System.IO;
using System.Reflection;

namespace Ixlelin.UserPanel
{
	/// <summary>
	/// OnInit must run first: it creates oZZCaptions and, when access is granted, oXForm. It also
	/// fills the request-scoped fields that the other methods read.
	/// </summary>
	public class UID22009AUI:BaseAction
	{
		private const string ZFILE_NAME = "UID22009AUI";
		/// <summary>
		/// Null unless the access check in OnInit passed. Every other OnInit branch sets cAUTH_CODE
		/// to 1, which makes Process return at once.
		/// </summary>
		private XForm oXForm;
		private WebPanels objWebPanels;
		private ZZCaptions oZZCaptions;
		private XStatus objXStatus = new XStatus();
		private WebCells objWebCells = new WebCells();
		private ZZDocsPermission _DocsPermission = new ZZDocsPermission();
		private Window oWindow = new Window();
		private WebBTNS objWebBTNS = new WebBTNS();
		private WebDocViewer oWebDocViewer = new WebDocViewer();
		/// <summary>
		/// True only when the request field lnk_FILE_Viewer is exactly "Y". Render needs this and
		/// an existing file before it writes the viewer page.
		/// </summary>
		private bool FILE_Viewer = false;
		/// <summary>
		/// Stays empty until OnPreview runs an adapter. Render checks it with File.Exists and
		/// URL-encodes it into the viewer link.
		/// </summary>
		private string ZZFILE_Url = "";
		/// <summary>
		/// 0 while every OnInit check passes, 1 after any of them fails.
		/// </summary>
		private int cAUTH_CODE = 0;
		/// <summary>
		/// Carries the data-cache key. OnInit names it Txt_LOGON_CACHE and adds it to the form, so
		/// the key is posted back with the page.
		/// </summary>
		private WebHideBox objWebHideBox = new WebHideBox();
		protected WebCaption objWORHDTM_XUID_CODE = new WebCaption();
		/// <summary>
		/// These three boxes are fields, not locals, so the OnInit loop can reuse them for matching
		/// columns and _Initialize can prefill them from the request.
		/// </summary>
		private WebTextBox objWORHDTM_ITEM_NO = new WebTextBox();
		private WebBrowser objWORHDTM_ITEM_NOBrw = new WebBrowser();
		private WebTextBox objWORHDTM_WO_NO = new WebTextBox();
		private WebBrowser objWORHDTM_WO_NOBrw = new WebBrowser();
		private WebTextBox objWORDTLM_ITEM_NO = new WebTextBox();
		private WebBrowser objWORDTLM_ITEM_NOBrw = new WebBrowser();
		private UID22009ABB objUID22009ABB = new UID22009ABB();

		public UID22009AUI()
		{
		}

		/// <summary>
		/// Fills the grid and the data cache like OnSearch, then tries to build a printable
		/// document and adds the export button and the viewer script.
		/// </summary>
		public override void OnPreview()
		{
			objUID22009ABB.FileName = "UID22009A";
			objUID22009ABB.ZZLiveBlock = this.ZZLiveBlock;
			objUID22009ABB.ZZLOGON_ID = this.ZZLOGON_ID;
			objUID22009ABB.Trans = this.Trans;
			// Process must run before WXFLite is read, because the grid, the cache and the adapter
			// all take its result.
			objUID22009ABB.Process();
			objWebCells.WXFLite = objUID22009ABB.WXFLite;
			objWebCells.LOGON_LANG = this.LOGON_LANG;
			objWebCells.CHECKBOX = false;
			objWebCells.LOGON_CACHE = ZZGeneral.XUID();
			XDataCache objXDataCache = new XDataCache();
			objXDataCache.LOGON_CACHE = objWebCells.LOGON_CACHE;
			objXDataCache.APP_PATH = this.APP_PATH;
			objXDataCache.ZZLOGON_ID = this.ZZLOGON_ID;
			objXDataCache.ZZLiveBlock = this.ZZLiveBlock;
			objXDataCache.UID_CODE = "UID22009A";
			objXDataCache.IPAddress = ZZGeneral.IPAddress();
			objXDataCache.CONTEXT = objUID22009ABB.WXFLite;
			objXDataCache.DbName = this.DbName;
			objXDataCache.Write();
			// Copies the key back from the cache after Write, so the grid uses the key the cache
			// holds once written.
			objWebCells.LOGON_CACHE = objXDataCache.LOGON_CACHE;
			// The .xml file is tried first and the .config file is the fallback. If neither
			// exists, no document is built and ZZFILE_Url stays empty.
			string sConfigPath = this.APP_PATH + "cfg\\PrintableDocument.xml";
			if(File.Exists(sConfigPath)==false)
			{
				sConfigPath = this.APP_PATH + "cfg\\PrintableDocument.config";
			}

			if(File.Exists(sConfigPath)==true)
			{
				StringBuilder sb = ZZGeneral.ReadStream(sConfigPath);
				VContexts objVContexts = new VContexts(sb.ToString());
				// DefaultPrintableDocument names another key in the same config, and that key's
				// value is the adapter class. For example, DefaultPrintableDocument=Foo and
				// Foo=Bar loads System\Extensions\Bar.dll and creates type Bar. A missing setting
				// falls back to the key "ll".
				string sDefaultPrintableDocument = objVContexts.getValue("DefaultPrintableDocument");
				string sAdapterPath = "";
				if(string.IsNullOrEmpty(sDefaultPrintableDocument))
				{
					sDefaultPrintableDocument = "ll";
				}
				string sClassAdapter = objVContexts.getValue(sDefaultPrintableDocument);

				sAdapterPath = this.APP_PATH + "System\\Extensions\\" + sClassAdapter + ".dll";
				if(File.Exists(sAdapterPath)==true)
				{
					Assembly objAssembly = Util.ReadAssembly(sAdapterPath);
					Ixlelin.Framework.PrintableDocument objPrintableDocument = (Ixlelin.Framework.PrintableDocument)objAssembly.CreateInstance(sClassAdapter);
					
					// Only the language-neutral layout is used here. The template path is passed
					// even if the file is missing; only the grid viewer flag depends on it
					// existing.
					string sLayoutPath = this.APP_PATH + "Layouts\\Default\\UID22009A.lst";
					if(File.Exists(sLayoutPath)==true)
					{
						objWebCells.Wxf_LLViewer = true;
					}

					objPrintableDocument.LOGON_LANG = this.LOGON_LANG;
					objPrintableDocument.UID_CODE = "UID22009A";
					objPrintableDocument.APP_PATH = this.APP_PATH;
					objPrintableDocument.Trans = this.Trans;
					objPrintableDocument.Template = sLayoutPath;
					objPrintableDocument.WXFLite = objUID22009ABB.WXFLite;
					// Execute produces the file, and FileUrl is kept for the viewer script and for
					// Render.
					objPrintableDocument.Execute();
					ZZFILE_Url = objPrintableDocument.FileUrl;
					ZZTrace.Error(ZFILE_NAME,ZZFILE_Url);
				}
			}

			// The button opens PrintableDocument.ashx in a new window. It passes the cache key,
			// screen code, language and database, and forces the xls adapter.
			if(objXDataCache.LOGON_CACHE!="")
			{
				VContexts sPARAM = new VContexts();
				sPARAM["BUTTON_ID"] = "btn_" + this.UID_CODE;
				sPARAM["Caption"] = oZZCaptions.Caption(this.UID_CODE,"lbl_Export_Xls");
				sPARAM["BTN_ATVT_CODE"] = "javascript";
				sPARAM["STAGEU_STATUS"] = "";
				sPARAM["STATUS_CODE"] = "";
				sPARAM["XEVENT_CODE"] = "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objXDataCache.LOGON_CACHE + "&Txt_UID_CODE=" + this.UID_CODE + "&l=" + this.LOGON_LANG + "&d=" + this.DbName + "&lnk_DefaultPrintableDocument=xls');";
				sPARAM["MESSAGE_ID"] = "";
				sPARAM["STAGE_CODE"] = "";
				sPARAM["BTN_HK_CODE"] = "";
				sPARAM["TITLE_ID"] = "";
				sPARAM["ICON_CODE"] = "Xls.gif";
				oXForm.AddXFuns(sPARAM);
			}

			// The hidden box gets the key so a later postback reuses the same cached data.
			// llViewer receives the encoded file URL, which is empty when no document was made.
			objWebHideBox.Text = objWebCells.LOGON_CACHE;
			oWindow.Java_Script = string.Format("llViewer('','UID22009A','{0}');",ZZGeneral.XUrlEncode(ZZFILE_Url));
		}

		/// <summary>
		/// Same data path as OnPreview, without building a document. The layout here can be
		/// language-specific.
		/// </summary>
		public override void OnSearch()
		{
			objUID22009ABB.FileName = "UID22009A";
			objUID22009ABB.ZZLiveBlock = this.ZZLiveBlock;
			objUID22009ABB.ZZLOGON_ID = this.ZZLOGON_ID;
			objUID22009ABB.Trans = this.Trans;
			objUID22009ABB.Process();

			objWebCells.WXFLite = objUID22009ABB.WXFLite;
			objWebCells.LOGON_LANG = this.LOGON_LANG;
			objWebCells.CHECKBOX = false;
			XDataCache objXDataCache = new XDataCache();
			// The key is set on the cache only. The grid and hidden box receive it after the
			// export button is added.
			objXDataCache.LOGON_CACHE = ZZGeneral.XUID();
			objXDataCache.APP_PATH = this.APP_PATH;
			objXDataCache.ZZLOGON_ID = this.ZZLOGON_ID;
			objXDataCache.ZZLiveBlock = this.ZZLiveBlock;
			objXDataCache.DbName = this.DbName;
			objXDataCache.UID_CODE = "UID22009A";
			objXDataCache.IPAddress = ZZGeneral.IPAddress();
			objXDataCache.CONTEXT = objUID22009ABB.WXFLite;
			ZZTrace.Debug(ZFILE_NAME,objUID22009ABB.WXFLite.RecordCount);
			objXDataCache.Write();

			string sLayoutPath = this.APP_PATH + "Layouts\\Default\\UID22009A.lst";
			// For example, LOGON_LANG "en" uses Layouts\Default\en\UID22009A.lst when that file
			// exists and the default layout otherwise. An empty language always uses the default.
			if(this.LOGON_LANG!="")
			{
				if(File.Exists(this.APP_PATH + "Layouts\\Default\\" + this.LOGON_LANG + "\\UID22009A.lst")==true)
				{
					sLayoutPath = this.APP_PATH + "Layouts\\Default\\" + this.LOGON_LANG + "\\UID22009A.lst";
				}
			}
			
			if(File.Exists(sLayoutPath)==true)
			{
				objWebCells.Wxf_LLViewer = true;
			}
			if(objXDataCache.LOGON_CACHE!="")
			{
				VContexts sPARAM = new VContexts();
				sPARAM["BUTTON_ID"] = "btn_" + this.UID_CODE;
				sPARAM["Caption"] = oZZCaptions.Caption(this.UID_CODE,"lbl_Export_Xls");
				sPARAM["BTN_ATVT_CODE"] = "javascript";
				sPARAM["STAGEU_STATUS"] = "";
				sPARAM["STATUS_CODE"] = "";
				sPARAM["XEVENT_CODE"] = "window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + objXDataCache.LOGON_CACHE + "&Txt_UID_CODE=" + this.UID_CODE + "&l=" + this.LOGON_LANG + "&d=" + this.DbName + "&lnk_DefaultPrintableDocument=xls');";
				sPARAM["MESSAGE_ID"] = "";
				sPARAM["STAGE_CODE"] = "";
				sPARAM["BTN_HK_CODE"] = "";
				sPARAM["TITLE_ID"] = "";
				sPARAM["ICON_CODE"] = "Xls.gif";
				oXForm.AddXFuns(sPARAM);
			}

			objWebCells.LOGON_CACHE = objXDataCache.LOGON_CACHE;
			objWebHideBox.Text = objXDataCache.LOGON_CACHE;
		}

		/// <summary>
		/// Cancel only restores the view status from the current event status.
		/// </summary>
		public override void OnCancel()
		{
			this.ZZVIEW_STATUS_CODE = this.ZZEventStatus;
		}

		/// <summary>
		/// Skips all work after a failed OnInit check, so code that needs oXForm is never reached
		/// with it null.
		/// </summary>
		public override void Process()
		{
			if(cAUTH_CODE == 1)
			{
				return;
			}
			
			// The specific exception types must precede Exception, as the compiler requires. A
			// LogisticException becomes a localized message built from its Name, Logistic and
			// Refx; the other two show the raw message. Each branch logs the full details.
			try
			{
				base.Process();
			}
			catch(LogisticException cex)
			{
				MessageInfo objMessageInfo = new MessageInfo();
				objMessageInfo.DbName = this.DbName;
				objMessageInfo.Trans = this.Trans;
				objMessageInfo.ZZLiveBlock = this.ZZLiveBlock;
				oWindow.MessageBox(objMessageInfo.XMessageInfo("UID22009A",cex.Name,cex.Logistic,cex.Refx));
				ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=["+cex.Message+"]"
					+"<HR>Source=["+cex.Source+"]"
					+"<HR>StackTrace=["+cex.StackTrace+"]"
					+"<HR>TargetSite=["+cex.TargetSite+"]");
			}
			catch(StreamException cex)
			{
				oWindow.MessageBox(cex.Message);
				ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=["+cex.Message+"]"
					+"<HR>Source=["+cex.Source+"]"
					+"<HR>StackTrace=["+cex.StackTrace+"]"
					+"<HR>TargetSite=["+cex.TargetSite+"]");
			}
			catch (Exception cex)
			{
				oWindow.MessageBox(cex.Message);
				ZZTrace.Error(ZFILE_NAME,"<HR>MessageInfo=["+cex.Message+"]"
					+"<HR>Source=["+cex.Source+"]"
					+"<HR>StackTrace=["+cex.StackTrace+"]"
					+"<HR>TargetSite=["+cex.TargetSite+"]");
			}
			finally
			{
				ZZTrace.Debug(ZFILE_NAME,"Finally");
			}
		}

		/// <summary>
		/// Order matters: the screen code and status come first, because the live block, language,
		/// database and transaction set here feed every later step.
		/// </summary>
		public override void OnInit(HttpContext objHttpContext)
		{
			this.UID_CODE = "UID22009A";
			objXStatus.OnInit(objHttpContext);
			
			objXStatus["ZZXUID_CODE"] = this.UID_CODE;
			objXStatus["ZZUSQL_CODE"] = "QID22009A";
			this.ZZLiveBlock = objXStatus["ZZLiveBlock"];
			this.ZZEventStatus = objXStatus["ZZEventStatus"];
			this.ZZEventArgs = objXStatus["ZZEventArgs"];
			this.ZZVIEW_STATUS_CODE = objXStatus["ZZVIEW_STATUS_CODE"];
			this.LOGON_LANG = objXStatus["LOGON_LANG"];
			this.DbName = ZZGeneral.DbName();
			this.Trans = new StreamContext(this.DbName);

			XLiveManagement objXLiveManagement = XLiveManagement.getInstance();
			objXLiveManagement.DbName = this.DbName;

			// With no language in the status, the session's language is used and written back to
			// the status so it persists.
			if(this.LOGON_LANG=="")
			{
				this.LOGON_LANG = objXLiveManagement[this.ZZLiveBlock].getValue("LOGON_LANG");
				objXStatus["LOGON_LANG"] = this.LOGON_LANG;
			}
			// An empty login id is taken as a timed-out session in the checks below.
			this.ZZLOGON_ID = objXLiveManagement[this.ZZLiveBlock].getValue("LOGON_ID");
			_DocsPermission.ZZLiveBlock = this.ZZLiveBlock;
			_DocsPermission.Trans = this.Trans;
			oZZCaptions = new ZZCaptions();
			oZZCaptions.ZZLiveBlock = this.ZZLiveBlock;
			oZZCaptions.DbName = this.DbName;
			oZZCaptions.LOGON_LANG = this.LOGON_LANG;
			
			oWindow.ZZLiveBlock = this.ZZLiveBlock;
			// Panels are added before the checks, so the window has them even when only a message
			// is shown.
			dbTab objTab = new dbTab();
			objTab.ZZLiveBlock = this.ZZLiveBlock;
			objTab.Trans = this.Trans;
			objTab.LOGON_LANG = this.LOGON_LANG;
			objTab.UID_CODE = this.UID_CODE;
			objTab.Create();
			objWebPanels = objTab.Panels;
			oWindow.DbName = this.DbName;
			oWindow.AddPanels(objWebPanels);
			// The checks run in order: timeout first, then an invalid request, then access rights.
			// Only the first failing check shows its message.
			if(this.ZZLOGON_ID.Equals(""))
			{
				cAUTH_CODE = 1;
				oWindow.MessageBox(oZZCaptions.Caption(this.UID_CODE,"lbl_SessionTimeOut"));
			}
			else if(objXLiveManagement.CheckValidRequest(this.ZZLiveBlock)==false)
			{
				cAUTH_CODE = 1;
				oWindow.MessageBox(oZZCaptions.Caption(this.UID_CODE,"lbl_InValidLogin"));
			}
			else if(_DocsPermission.AccessRight(this.UID_CODE,this.ZZLOGON_ID,"ACCESS") == true)
			{
				// Captions are loaded only after access is granted, before any field labels are
				// requested.
				oZZCaptions.LoadCaption();
				dbToolbar objWebToolbar = new dbToolbar();
				objWebToolbar.ZZLiveBlock = this.ZZLiveBlock;
				objWebToolbar.LOGON_LANG = this.LOGON_LANG;
				objWebToolbar.BTNS_CODE = "QUERY";
				objWebToolbar.UID_CODE = this.UID_CODE;
				objWebToolbar.Trans = this.Trans;
				string sLayoutPath = this.APP_PATH + "Layouts\\Default\\UID22009A.lst";
				if(this.LOGON_LANG!="")
				{
					if(File.Exists(this.APP_PATH + "Layouts\\Default\\" + this.LOGON_LANG + "\\UID22009A.lst")==true)
					{
						sLayoutPath = this.APP_PATH + "Layouts\\Default\\" + this.LOGON_LANG + "\\UID22009A.lst";
					}
				}

				// The toolbar is in print mode only when a layout file exists and the client is
				// not mobile; otherwise it is in query mode.
				if(File.Exists(sLayoutPath)==true && ZZGeneral.IsMobile()==false)
				{
					objWebToolbar.ODTP_STATUS_CODE = "PRN";
				}
				else
				{
					objWebToolbar.ODTP_STATUS_CODE = "QRY";
				}

				objWebToolbar.Process();
				objWebBTNS = objWebToolbar.XWebBTNS;
				oWindow.AddToolBar(objWebBTNS);

				oXForm = new XForm();

				oXForm.ZZLiveBlock = objXStatus["ZZLiveBlock"];
				oXForm.Trans = this.Trans;
				oXForm.UID_CODE = this.UID_CODE;
				oXForm.LOGON_LANG = this.LOGON_LANG;

				XOption objXOption = new XOption();
				objXOption.ZZLiveBlock = objXStatus["ZZLiveBlock"];
				objXOption.UID_CODE = this.UID_CODE;
				objXOption.Trans = this.Trans;
				objXOption.LOGON_LANG = this.LOGON_LANG;
				objXOption.All_Opt = true;

				XOption objXOption2 = new XOption();
				objXOption2.ZZLiveBlock = this.ZZLiveBlock;
				objXOption2.UID_CODE = this.UID_CODE;
				objXOption2.Trans = this.Trans;
				objXOption2.LOGON_LANG = this.LOGON_LANG;

				// Any value other than "Y", including a missing field, turns the viewer off.
				if(ZZGeneral.XRequest("lnk_FILE_Viewer")=="Y")
				{
					FILE_Viewer = true;
				}
				else
				{
					FILE_Viewer = false;
				}
				// Rows come in ORDINAL order, which fixes the order of the form fields through the
				// increasing Index.
				QueryRows qryRows = new QueryRows(this.Trans);
				qryRows.CommandText = "SELECT * FROM ZUPRGDTM " +
					"WHERE UID_CODE = '" + this.UID_CODE + "' " +
					"AND ACTIVE_BIT<>0 " +
					"ORDER BY ORDINAL" ;
				qryRows.Open();
				// Each control takes the next index from 10000 upward. A datetime column outside
				// VARIABLE uses two.
				int iIndex = 10000;
				while(!qryRows.EOF)
				{
					string sTableName = qryRows.getValue("TABLE_NAME");
					string sColumnName = qryRows.getValue("COLUMN_NAME");
					string sStageUStatus = qryRows.getValue("STAGEU_STATUS");
					string sBaseColumnName = qryRows.getValue("BASE_COLUMN_NAME");
					string sBaseTableName = qryRows.getValue("BASE_TABLE_NAME");
					string sColumnClassCode = qryRows.getValue("COLUMN_CLASS_CODE");
					string sColumnTpCode = qryRows.getValue("COLUMN_TP_CODE");
					string sDataViewer = qryRows.getValue("DATA_VIEWER");
					string sRelyDefault = qryRows.getValue("RELY_DEFAULT");
					string sRelyView = qryRows.getValue("RELY_VIEW");
					string sOptCode = qryRows.getValue("OPT_CODE");
					// A non-nullable column becomes a compulsory field.
					bool bCOMPULSORY = !qryRows.getBoolean("COLUMN_NULLABLE");
					bool bLINE_REVEAL = qryRows.getBoolean("LINE_REVEAL");
					bool bNEW_LINE = qryRows.getBoolean("NEW_LINE");

					string sLABEL_ID = qryRows.getValue("LABEL_ID");
					int iCOLS_SPAN = qryRows.getInteger("COLS_SPAN");
					int iROWS_SPAN = qryRows.getInteger("ROWS_SPAN");
					int iColumnHeight = qryRows.getInteger("COLUMN_HEIGHT");
					int iDecimalPoint = 0;
					
					// For example, table WORHDTM and column WO_NO give control name
					// Txt_WORHDTM_WO_NO and cache key "<DbName>_COLUMN_WORHDTM_WO_NO". The
					// database prefix keeps entries from different databases apart.
					string cacheKey = sTableName + "_" + sColumnName;
					string ZZCacheKey = this.DbName + "_COLUMN_" + cacheKey;
					// On a hit, the cached type replaces the type read from the ZUPRGDTM row.
					if(oColumnCache.ContainsKey(ZZCacheKey))
					{
						VContexts objItemData=oColumnCache[ZZCacheKey];
						sColumnTpCode = objItemData.getValue("COLUMN_TP_CODE"); 
						iDecimalPoint = objItemData.getInteger("DECIMAL_POINT");
					}
					else
					{
						// On a miss, ZUCOLUTM is queried. If it has no row, the row's own type
						// with 0 decimals is cached instead, and that result is reused for the
						// life of the process. Two concurrent misses both query, and the last
						// write wins.
						QueryRows rs = new QueryRows(this.Trans);
						VContexts objItemData=new VContexts(); 
						rs.CommandText = "SELECT COLUMN_TP_CODE,DECIMAL_POINT FROM ZUCOLUTM WHERE TABLE_NAME = '"+ sTableName.Replace("'","''") +"' AND COLUMN_NAME='"+sColumnName.Replace("'","''")+"'";
						rs.Open(); 
						if(!rs.EOF) 
						{ 
							objItemData["COLUMN_TP_CODE"] = rs.getValue("COLUMN_TP_CODE"); 
							objItemData["DECIMAL_POINT"] = rs.getInteger("DECIMAL_POINT"); 
						} 
						else
						{
							objItemData["COLUMN_TP_CODE"] = sColumnTpCode;
							objItemData["DECIMAL_POINT"] = 0; 
						}
						rs.Close();
						oColumnCache[ZZCacheKey]=objItemData;
						sColumnTpCode = objItemData.getValue("COLUMN_TP_CODE"); 
						iDecimalPoint = objItemData.getInteger("DECIMAL_POINT");
					}

					// A column class overrides the decimal places. This lookup is not cached and
					// runs for every decimal column that has a class.
					if(sColumnTpCode=="decimal" && sColumnClassCode!="")
					{
						QueryRows rs = new QueryRows(this.Trans);
						rs.CommandText = "SELECT DECIMAL_POINT FROM ZTCLASSM WHERE COLUMN_CLASS_CODE = '"+ sColumnClassCode.Replace("'","''") +"'";
						rs.Open();
						if(!rs.EOF)
						{
							iDecimalPoint = rs.getInteger("DECIMAL_POINT");
						}
						rs.Close();
					}

					// Datetime columns become a range: a _FM box and a _TO box beside it, since
					// the second has NEW_LINE false. Columns of the VARIABLE table get only the
					// _FM box.
					if(sColumnTpCode=="datetime")
					{
						WebDateBox objTEXTBOX = new WebDateBox();
						objTEXTBOX.Name = "Txt_"+ cacheKey + "_FM";
						objTEXTBOX.Length = 40;
						objTEXTBOX.Height = iColumnHeight;
						objTEXTBOX.Decimal_Point = iDecimalPoint;
						objTEXTBOX.STATUS_CODE = sStageUStatus;
						objTEXTBOX.Compulsory = bCOMPULSORY;
						objTEXTBOX.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
						objTEXTBOX.COLSPAN =  iCOLS_SPAN;
						objTEXTBOX.ROWSPAN =  iROWS_SPAN;
						objTEXTBOX.NEW_LINE = bNEW_LINE;
						objTEXTBOX.NEW_CELL = true;
						objTEXTBOX.LINE_REVEAL = bLINE_REVEAL;
						objTEXTBOX.Index = iIndex++;
						oXForm.AddObject(objTEXTBOX);

						if(sTableName != "VARIABLE")
						{
							objTEXTBOX = new WebDateBox();
							objTEXTBOX.Name = "Txt_"+ cacheKey + "_TO";
							objTEXTBOX.Length = 40;
							objTEXTBOX.Height = iColumnHeight;
							objTEXTBOX.Decimal_Point = iDecimalPoint;
							objTEXTBOX.STATUS_CODE = sStageUStatus;
							objTEXTBOX.Compulsory = bCOMPULSORY;
							objTEXTBOX.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
							objTEXTBOX.COLSPAN =  iCOLS_SPAN;
							objTEXTBOX.ROWSPAN =  iROWS_SPAN;
							objTEXTBOX.NEW_LINE = false;
							objTEXTBOX.NEW_CELL = true;
							objTEXTBOX.LINE_REVEAL = bLINE_REVEAL;
							objTEXTBOX.Index = iIndex++;
							oXForm.AddObject(objTEXTBOX);
						}
					}
					else if(sColumnTpCode=="decimal")
					{
						WebDigitBox objDigitBox = new WebDigitBox();
						objDigitBox.Name = "Txt_"+ cacheKey;
						objDigitBox.Length = 8;
						objDigitBox.Height = iColumnHeight;
						objDigitBox.Decimal_Point = iDecimalPoint;
						objDigitBox.STATUS_CODE = sStageUStatus;
						objDigitBox.Compulsory = bCOMPULSORY;
						objDigitBox.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
						objDigitBox.COLSPAN =  iCOLS_SPAN;
						objDigitBox.ROWSPAN =  iROWS_SPAN;
						objDigitBox.NEW_LINE = bNEW_LINE;
						objDigitBox.NEW_CELL = true;
						objDigitBox.LINE_REVEAL = bLINE_REVEAL;
						objDigitBox.Index = iIndex++;
						oXForm.AddObject(objDigitBox);
					}
					else if(sColumnTpCode=="boolean")
					{
						WebCheckBox objChkBox = new WebCheckBox();
						objChkBox.Name = "Txt_"+ cacheKey;
						objChkBox.Length = 8;
						objChkBox.Height = iColumnHeight;
						objChkBox.STATUS_CODE = sStageUStatus;
						objChkBox.Compulsory = bCOMPULSORY;
						objChkBox.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
						objChkBox.COLSPAN =  iCOLS_SPAN;
						objChkBox.ROWSPAN =  iROWS_SPAN;
						objChkBox.NEW_LINE = bNEW_LINE;
						objChkBox.NEW_CELL = true;
						objChkBox.LINE_REVEAL = bLINE_REVEAL;
						objChkBox.Index = iIndex++;
						oXForm.AddObject(objChkBox);
					}
					else if(sOptCode != "")
					{
						WebOption objOption=new WebOption();
						objOption.Name="Txt_"+ cacheKey;
						objOption.Length=40;
						objOption.Height = iColumnHeight;
						objOption.Decimal_Point = iDecimalPoint;
						objOption.STATUS_CODE = sStageUStatus;
						objOption.Compulsory = bCOMPULSORY;
						objOption.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
						objOption.COLSPAN =  4;
						objOption.ROWSPAN =  iROWS_SPAN;
						objOption.NEW_LINE = bNEW_LINE;
						objOption.NEW_CELL = true;
						objOption.LINE_REVEAL = bLINE_REVEAL;
						objOption.Index = iIndex++;
						objXOption2.OPT_CODE = sOptCode;
						objXOption2.Process();
						objOption.Option = objXOption2.Option;
						oXForm.AddObject(objOption);
					}
					else
					{
						// The three columns reached by request prefill reuse their field
						// instances; every other column gets a new box.
						WebTextBox objTEXTBOX = cacheKey=="WORHDTM_ITEM_NO" ? objWORHDTM_ITEM_NO : cacheKey=="WORHDTM_WO_NO" ? objWORHDTM_WO_NO : cacheKey=="WORDTLM_ITEM_NO" ? objWORDTLM_ITEM_NO : new WebTextBox();
						objTEXTBOX.Name = "Txt_"+ cacheKey;
						objTEXTBOX.Length = 40;
						objTEXTBOX.Height = iColumnHeight;
						objTEXTBOX.Decimal_Point = iDecimalPoint;
						objTEXTBOX.STATUS_CODE = sStageUStatus;
						objTEXTBOX.Compulsory = bCOMPULSORY;
						objTEXTBOX.Caption = oZZCaptions.Caption(this.UID_CODE,sLABEL_ID);
						objTEXTBOX.COLSPAN =  4;
						objTEXTBOX.ROWSPAN =  iROWS_SPAN;
						objTEXTBOX.NEW_LINE = bNEW_LINE;
						objTEXTBOX.NEW_CELL = true;
						objTEXTBOX.LINE_REVEAL = bLINE_REVEAL;
						objTEXTBOX.Index = iIndex++;

						// RELY_DEFAULT attaches a lookup browser targeting
						// BASE_TABLE_NAME.BASE_COLUMN_NAME.
						if(sRelyDefault != "")
						{
							WebBrowser objWebBrowser = new WebBrowser();
							objWebBrowser.UGET_CODE = sRelyDefault;
							objWebBrowser.Data_Viewer = sDataViewer;
							objWebBrowser.ACTIVE_FIELD = sBaseTableName + "." + sBaseColumnName;
							objTEXTBOX.Browser= objWebBrowser;
						}

						// RELY_VIEW takes precedence. With RELY_VIEW "V1", leaving Txt_X calls
						// RefreshData('V1','VIEW','Txt_X'); without it, RELY_DEFAULT gives mode
						// XREF and also sets UGET_CODE.
						if(sRelyView!="")
						{
							objTEXTBOX.OnBlurEvents = "RefreshData('"+ sRelyView +"','VIEW','Txt_"+ cacheKey+"');";
						}
						else if(sRelyDefault!="")
						{
							objTEXTBOX.OnBlurEvents = "RefreshData('"+ sRelyDefault +"','XREF','Txt_"+ cacheKey+"');";
							objTEXTBOX.UGET_CODE = sRelyDefault;
						}
						oXForm.AddObject(objTEXTBOX);
					}
					qryRows.MoveNext();
				}
				qryRows.Close();
				
				// This caption shows the screen code and goes through AuthObject, not AddObject.
				objWORHDTM_XUID_CODE.Name = "Txt_WORHDTM_XUID_CODE";
				objWORHDTM_XUID_CODE.Caption = oZZCaptions.Caption(this.UID_CODE,"lbl_XUID_CODE");
				objWORHDTM_XUID_CODE.Text = "UID22009A";
				oXForm.AuthObject(objWORHDTM_XUID_CODE);

				objWebHideBox.Name = "Txt_LOGON_CACHE";
				oXForm.AddObject(objWebHideBox);

				// The grid is read-only, pages 20 rows and is named after the query code.
				objWebCells.Name = "QID22009A";
				objWebCells.PickUp = false;
				objWebCells.Trans = this.Trans;
				objWebCells.ZZLiveBlock = this.ZZLiveBlock;
				objWebCells.AsyncWxfPage = false;
				objWebCells.OperationMode = "ReadOnly";
				objWebCells.PageSize = 20;
				objWebCells.DbName = this.DbName;
				objWebCells.LOGON_LANG = this.LOGON_LANG;
				oWindow.AddWxfPanel(objWebCells);

				oWindow.AddWebForm(oXForm);
			}
			else
			{
				cAUTH_CODE = 1;
				oWindow.MessageBox(oZZCaptions.Caption(this.UID_CODE,"lbl_AccessRight"));
			}
			// Both calls run after every branch, including failed checks, so the window is
			// initialized and request prefills applied even when only a message is shown.
			oWindow.OnInit(objHttpContext);
			this._Initialize(objHttpContext);
		}

		/// <summary>
		/// Copies only non-empty request values into the three reused boxes. It runs after the
		/// field loop, so a value overrides nothing but the empty default text.
		/// </summary>
		private void _Initialize(HttpContext objHttpContext)
		{
			if(ZZGeneral.XRequest("lnk_WORHDTM_ITEM_NO")!="")
			{
				ZZTrace.Debug(ZFILE_NAME,"lnk_WORHDTM_ITEM_NO=["+ZZGeneral.XRequest("lnk_WORHDTM_ITEM_NO")+"]");
				objWORHDTM_ITEM_NO.Text = ZZGeneral.XRequest("lnk_WORHDTM_ITEM_NO");
			}
			if(ZZGeneral.XRequest("lnk_WORHDTM_WO_NO")!="")
			{
				ZZTrace.Debug(ZFILE_NAME,"lnk_WORHDTM_WO_NO=["+ZZGeneral.XRequest("lnk_WORHDTM_WO_NO")+"]");
				objWORHDTM_WO_NO.Text = ZZGeneral.XRequest("lnk_WORHDTM_WO_NO");
			}
			if(ZZGeneral.XRequest("lnk_WORDTLM_ITEM_NO")!="")
			{
				ZZTrace.Debug(ZFILE_NAME,"lnk_WORDTLM_ITEM_NO=["+ZZGeneral.XRequest("lnk_WORDTLM_ITEM_NO")+"]");
				objWORDTLM_ITEM_NO.Text = ZZGeneral.XRequest("lnk_WORDTLM_ITEM_NO");
			}
		}

		
		/// <summary>
		/// The viewer page is written only when the request asked for it and ZZFILE_Url names an
		/// existing file. Otherwise the grid is processed and the full window rendered.
		/// </summary>
		public override void Render(HtmlTextWriter objTextWriter)
		{
			bool bFileExist = false;
			ZZTrace.Debug(ZFILE_NAME,ZZFILE_Url);
			if(ZZFILE_Url != "")
			{
				ZZTrace.Debug(ZFILE_NAME,ZZFILE_Url);
				if(File.Exists(ZZFILE_Url)==true)
				{
					bFileExist = true;
				}
			}

			if(FILE_Viewer==true && bFileExist==true)
			{
				objTextWriter.WriteLine("<html>");
				objTextWriter.WriteLine("<head>");
				objTextWriter.WriteLine("</head>");
				objTextWriter.WriteLine("<body bgcolor=#F3F6FC topmargin=0 leftmargin=2 marginwidth=0 marginheight=0 border=0 onload='javascript:ZZXWindow();'>");

				
				objTextWriter.WriteLine("<form name=frmGlobal method=post id=frmGlobal>");
				objTextWriter.WriteLine("</form>");

				// The link reuses the hidden box's cache key and the URL-encoded file path, so the
				// handler can locate both the data and the file.
				oWebDocViewer.FileUrl = "PrintableDocument.ashx?Txt_LOGON_CACHE=" + objWebHideBox.Text + "&Txt_UID_CODE=UID22009A&Txt_FileURL=" + ZZGeneral.XUrlEncode(ZZFILE_Url) + "&Txt_LOGON_LANG=" + this.LOGON_LANG;
				oWebDocViewer.Render(objTextWriter);
				objTextWriter.WriteLine("</body>");
				objTextWriter.WriteLine("</html>");
			}
			else
			{
				objWebCells.ZZLiveBlock = this.ZZLiveBlock;
				oWindow.Trans = this.Trans;
				oWindow.VIEW_STATUS_CODE = this.ZZVIEW_STATUS_CODE;
				// The view status goes back into objXStatus before the window takes that status
				// object.
				objXStatus["ZZVIEW_STATUS_CODE"] = this.ZZVIEW_STATUS_CODE;
				objWebCells.STATUS_CODE = "VIEW";
				objWebCells.VIEW_STATUS_CODE = this.ZZVIEW_STATUS_CODE;
				objWebCells.LOGON_LANG = this.LOGON_LANG;
				// The grid must be processed before the window renders it.
				objWebCells.Process();
				objWebCells.AsyncWxfPage = false;
				oWindow.WindowsStatus = objXStatus;
				oWindow.UID_CODE = "UID22009A";
				oWindow.LOGON_LANG = this.LOGON_LANG;
				oWindow.APP_PATH = this.APP_PATH;
				oWindow.Template = "";
				oWindow.Render(objTextWriter);
				StringBuilder objStringblock=new StringBuilder();
				StringWriter cout=new StringWriter(objStringblock);
				objXStatus.CodeBlock(cout);
				oWindow.CodeBlock(cout);
			}

		}

		/// <summary>
		/// Static, so it is shared by all requests in the process. Entries are never removed or
		/// refreshed.
		/// </summary>
		private static ConcurrentDictionary<string,VContexts> oColumnCache = new ConcurrentDictionary<string,VContexts>();
	}
}
