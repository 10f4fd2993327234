/*
 * Gives screen handlers a fixed request sequence, and also defines the base for printable
 * documents, the result table type and an error that carries a message id.
 * BaseAction.ProcessRequest runs OnInit, then Process, which dispatches ZZEventStatus to OnSearch,
 * OnPreview or OnCancel, and then Render. A finally block closes Trans whenever it was set, even
 * after an exception, so subclasses open Trans in OnInit and need not close it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using Dot.StreamObject;

namespace Ixlelin.Framework
{
	public abstract class BaseAction:IHttpHandler
	{
		public string UID_CODE = "", ZZLiveBlock = "", ZZLOGON_ID = "", ZZEventStatus = "", ZZEventArgs = "", ZZVIEW_STATUS_CODE = "", LOGON_LANG = "", DbName = "", APP_PATH = "";
		public StreamContext Trans;

		public bool IsReusable
		{
			// The handler keeps per-request state in public fields, so each request needs its own
			// instance.
			get { return false; }
		}

		public void ProcessRequest(HttpContext objHttpContext)
		{
			APP_PATH = objHttpContext.Request.PhysicalApplicationPath;
			try
			{
				OnInit(objHttpContext);
				Process();
				Render(new HtmlTextWriter(objHttpContext.Response.Output));
			}
			finally
			{
				if(Trans!=null)
				{
					Trans.Close();
				}
			}
		}

		public virtual void Process()
		{
			// Any other status, including an empty one, runs no event method and goes straight on
			// to Render.
			if(ZZEventStatus=="SEARCH")
			{
				OnSearch();
			}
			else if(ZZEventStatus=="PREVIEW")
			{
				OnPreview();
			}
			else if(ZZEventStatus=="CANCEL")
			{
				OnCancel();
			}
		}

		public virtual void OnSearch()
		{
		}

		public virtual void OnPreview()
		{
		}

		public virtual void OnCancel()
		{
		}

		public abstract void OnInit(HttpContext objHttpContext);
		public abstract void Render(HtmlTextWriter objTextWriter);
	}

	public abstract class PrintableDocument
	{
		public string LOGON_LANG = "", UID_CODE = "", APP_PATH = "", Template = "", FileUrl = "";
		public StreamContext Trans;
		public WXFLite WXFLite;

		public abstract void Execute();
	}

	public class WXFLite:DataTable
	{
		public int RecordCount
		{
			get { return Rows.Count; }
		}
	}

	public class LogisticException:Exception
	{
		public string Name, Logistic, Refx;

		public LogisticException(string sName,string sLogistic,string sRefx):base(sName)
		{
			Name = sName;
			Logistic = sLogistic;
			Refx = sRefx;
		}
	}
}
