/*
 * Drives the running web app over HTTP and checks the pages for screen UID22009A: opening,
 * refusals, search with paging and caching, filters, cancel, preview, export, link prefill and
 * lookup. Most checks are substring, regex or order tests on the returned HTML. Rows counts result
 * lines by their work-order prefix. Scalar reads the app's SQLite file directly where the cache
 * table must be inspected.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

public class ScreenTests
{
	const string PAGES = "http://127.0.0.1:8080/UPl/";
	const string SCREEN = PAGES + "UID22009A.aspx?ZZLiveBlock=";

	static string Get(string sUrl)
	{
		return new WebClient().DownloadString(sUrl);
	}

	static string Post(string sUrl,string sForm)
	{
		WebClient objClient = new WebClient();
		objClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
		return objClient.UploadString(sUrl,sForm);
	}

	static object Scalar(string sSQL,string sId)
	{
		// The path is relative, so the tests must run from a folder two levels below the one
		// holding web.
		using(SqliteConnection objConnection = new SqliteConnection("Data Source=../../web/App_Data/ERP.db"))
		{
			objConnection.Open();
			SqliteCommand objCommand = new SqliteCommand(sSQL,objConnection);
			objCommand.Parameters.AddWithValue("@ID",sId);
			return objCommand.ExecuteScalar();
		}
	}

	/// <summary>
	/// Each part must appear after the end of the previous one, so this checks order as well as
	/// presence.
	/// </summary>
	static void InOrder(string sPage,params string[] sParts)
	{
		int iAt = 0;
		foreach(string sPart in sParts)
		{
			int iNext = sPage.IndexOf(sPart,iAt);
			Assert.True(iNext >= 0,sPart + " missing or out of order");
			iAt = iNext + sPart.Length;
		}
	}

	[Fact]
	public void OpenScreen()
	{
		string sPage = Get(SCREEN + "DEMO");
		InOrder(sPage,"Work order materials","value=\"Search\"","value=\"Preview\"","value=\"Cancel\"","Screen","UID22009A",
			"Plant*","<select name=\"Txt_WORHDTM_PLANT_CODE\"","tabindex=\"10000\"","value=\"P1\"","value=\"P2\"",
			"name=\"Txt_WORHDTM_WO_NO\"","tabindex=\"10001\"",
			"type=\"date\" name=\"Txt_WORHDTM_WO_DATE_FM\"","tabindex=\"10002\"","type=\"date\" name=\"Txt_WORHDTM_WO_DATE_TO\"","tabindex=\"10003\"",
			"name=\"Txt_WORHDTM_ITEM_NO\"","onblur=\"RefreshData('ITEM','XREF','Txt_WORHDTM_ITEM_NO');\"","ZZBrowser('WORHDTM.ITEM_NO','Txt_WORHDTM_ITEM_NO')",
			"name=\"Txt_WORDTLM_ITEM_NO\"","onblur=\"RefreshData('ITEM','VIEW','Txt_WORDTLM_ITEM_NO');\"",
			"type=\"number\" name=\"Txt_WORHDTM_WO_QTY\"","step=\"0.01\"","type=\"checkbox\" name=\"Txt_WORHDTM_CLOSED_BIT\"","tabindex=\"10007\"",
			"type=\"hidden\" name=\"Txt_LOGON_CACHE\"","name=\"ZZLiveBlock\" value=\"DEMO\"","name=\"LOGON_LANG\" value=\"en\"");
		// Only the header item field gets a lookup link, and the line item field must not.
		Assert.DoesNotContain("ZZBrowser('WORDTLM",sPage);
		// After the date-from field, no row may begin with a Date caption cell.
		Assert.DoesNotMatch("<tr>[^<]*<td>Date</td>",sPage.Substring(sPage.IndexOf("Txt_WORHDTM_WO_DATE_FM")));
	}

	[Fact]
	public void RefusalsShowTheirMessageAndNoForm()
	{
		// Pairs of a block name with the text its refusal page must show. None of these pages may
		// contain the form.
		string[,] sCases = {{"NOSUCH","timed out"},{"AWAY","not signed in from this address"},{"GUEST","no right to open"}};
		for(int i = 0;i < 3;i++)
		{
			string sPage = Get(SCREEN + sCases[i,0]);
			Assert.Contains(sCases[i,1],sPage);
			Assert.DoesNotContain("Txt_LOGON_CACHE",sPage);
		}
		// A search posted as GUEST must be refused before anything is cached, so the ZZCACHEM row
		// count must not change.
		object objRows = Scalar("SELECT COUNT(*) FROM ZZCACHEM","");
		string sSearch = Post(SCREEN + "GUEST","ZZEventStatus=SEARCH&Txt_WORHDTM_PLANT_CODE=P1");
		Assert.Contains("no right to open",sSearch);
		Assert.DoesNotContain("<table id=\"QID22009A\"",sSearch);
		Assert.Equal(objRows,Scalar("SELECT COUNT(*) FROM ZZCACHEM",""));
	}

	static int Rows(string sPage)
	{
		// Counts result rows whose first cell starts with WO-.
		return Regex.Matches(sPage,"<tr><td>WO-").Count;
	}

	static string CacheId(string sPage)
	{
		// Takes the cache id from the hidden Txt_LOGON_CACHE input, matching word characters only.
		return Regex.Match(sPage,"name=\"Txt_LOGON_CACHE\" id=\"Txt_LOGON_CACHE\" value=\"(\\w+)\"").Groups[1].Value;
	}

	[Fact]
	public void SearchPagesAndCachesTheResults()
	{
		string sPage = Post(SCREEN + "DEMO","ZZEventStatus=SEARCH&Txt_WORHDTM_PLANT_CODE=P1");
		// Plant P1 has 23 result rows: 20 on the first page and 3 on page 2.
		Assert.Equal(20,Rows(sPage));
		InOrder(sPage,"<table id=\"QID22009A\"><tr><th>Work order</th>","<th>Required quantity</th>","ZZPage('QID22009A',2)");
		string sCacheId = CacheId(sPage);
		// The export link must carry the new cache id, UID, language and database name.
		Assert.Contains("id=\"btn_UID22009A\" value=\"Export Xls\" onclick=\"window.open('../UPl/PrintableDocument.ashx?Txt_LOGON_CACHE=" + sCacheId + "&amp;Txt_UID_CODE=UID22009A&amp;l=en&amp;d=ERP&amp;",sPage);
		// The cache row records the logon id ADMIN for a search under the DEMO block.
		Assert.Equal("ADMIN",Scalar("SELECT LOGON_ID FROM ZZCACHEM WHERE LOGON_CACHE = @ID",sCacheId));
		sPage = Post(SCREEN + "DEMO","ZZEventStatus=SEARCH&Txt_WORHDTM_PLANT_CODE=P1&QID22009A_PAGE=2");
		Assert.Equal(3,Rows(sPage));
		// Every search writes a new cache entry, so the id changes between pages.
		Assert.NotEqual(sCacheId,CacheId(sPage));
	}

	[Fact]
	public void FiltersNarrowTheSearch()
	{
		// Pairs of expected row count and posted filters. The P2 case ends with an empty WO_NO,
		// and the quote case must match no rows rather than fail.
		string[,] sCases = {{"2","Txt_WORHDTM_WO_NO=WO-0002"},{"3","Txt_WORHDTM_WO_DATE_TO=2026-12-01&Txt_WORHDTM_WO_DATE_FM=2026-11-15"},
			{"2","Txt_WORHDTM_CLOSED_BIT=1"},{"2","Txt_WORHDTM_WO_QTY=20"},{"1","Txt_WORDTLM_ITEM_NO=RM-002"},
			{"1","Txt_WORHDTM_PLANT_CODE=P2&Txt_WORHDTM_WO_NO="},{"0","Txt_WORHDTM_WO_NO=O'1"}};
		for(int i = 0;i < sCases.GetLength(0);i++)
		{
			string sPage = Post(SCREEN + "DEMO","ZZEventStatus=SEARCH&" + sCases[i,1]);
			Assert.Equal(int.Parse(sCases[i,0]),Rows(sPage));
			// Takes the last field=value pair so the test can check that its value is echoed back
			// in the input.
			string[] sLast = sCases[i,1].Substring(sCases[i,1].LastIndexOf('&') + 1).Split('=');
			Assert.Contains("name=\"" + sLast[0] + "\" id=\"" + sLast[0] + "\" value=\"" + sLast[1] + "\"",sPage);
		}
	}

	[Fact]
	public void CancelShowsTheFormWithoutResults()
	{
		string sPage = Post(SCREEN + "DEMO","ZZEventStatus=CANCEL&Txt_WORHDTM_PLANT_CODE=P1");
		Assert.Contains("name=\"Txt_WORHDTM_WO_NO\"",sPage);
		Assert.Equal(0,Rows(sPage));
		// The event status is kept as a hidden field for the next post.
		Assert.Contains("name=\"ZZVIEW_STATUS_CODE\" value=\"CANCEL\"",sPage);
	}

	[Fact]
	public void PreviewHandsTheDocumentToTheViewerScript()
	{
		string sPage = Post(SCREEN + "DEMO","ZZEventStatus=PREVIEW&Txt_WORHDTM_PLANT_CODE=P1");
		Assert.Equal(20,Rows(sPage));
		// The preview script passes the URL-encoded file path to llViewer, and that path must lie
		// under web/Temp.
		string sFile = Regex.Match(sPage,"<script>llViewer\\('','UID22009A','([^']+)'\\);</script>").Groups[1].Value;
		Assert.StartsWith(Path.GetFullPath("../../web/Temp/"),HttpUtility.UrlDecode(sFile));
		string sDocument = Get(PAGES + "PrintableDocument.ashx?Txt_UID_CODE=UID22009A&Txt_FileURL=" + sFile);
		Assert.Contains("<title>Work order materials</title>",sDocument);
		// The document holds all 23 P1 rows, not only the first page.
		Assert.Equal(23,Rows(sDocument));
	}

	[Fact]
	public void ViewerPageFramesTheDocument()
	{
		// With lnk_FILE_Viewer=Y, the page must have no toolbar events and must frame the document
		// instead.
		string sPage = Post(SCREEN + "DEMO&lnk_FILE_Viewer=Y","ZZEventStatus=PREVIEW&Txt_WORHDTM_PLANT_CODE=P1");
		Assert.DoesNotContain("ZZEvent(",sPage);
		string sFrame = HttpUtility.HtmlDecode(Regex.Match(sPage,"<iframe src=\"(PrintableDocument.ashx[^\"]+Txt_FileURL=[^\"]+)\"").Groups[1].Value);
		Assert.Equal(23,Rows(Get(PAGES + sFrame)));
	}

	[Fact]
	public void ExportSendsTheCachedResultsAndRefusesOthers()
	{
		string sPage = Post(SCREEN + "DEMO","ZZEventStatus=SEARCH&Txt_WORHDTM_PLANT_CODE=P2");
		string sLink = HttpUtility.HtmlDecode(Regex.Match(sPage,"window.open\\('../UPl/([^']+)'").Groups[1].Value);
		WebClient objClient = new WebClient();
		string sFile = objClient.DownloadString(PAGES + sLink);
		Assert.Equal("application/vnd.ms-excel",objClient.ResponseHeaders["Content-Type"]);
		Assert.Equal("attachment; filename=UID22009A.xls",objClient.ResponseHeaders["Content-Disposition"]);
		// Plant P2 has one row, and the export holds it.
		Assert.Equal(1,Rows(sFile));
		Assert.Contains("<td>WO-0003</td>",sFile);
		// A changed cache id and a path that leaves Temp must both fail with an error status.
		Assert.Throws<WebException>(() => Get(PAGES + sLink.Replace(CacheId(sPage),"0")));
		Assert.Throws<WebException>(() => Get(PAGES + "PrintableDocument.ashx?Txt_FileURL=" + Uri.EscapeDataString(Path.GetFullPath("../../web/Temp") + "/../web.config")));
	}

	[Fact]
	public void LinksPrefillTheirFields()
	{
		string sPage = Get(SCREEN + "DEMO&lnk_WORHDTM_WO_NO=WO-0003&lnk_WORDTLM_ITEM_NO=RM-001");
		Assert.Contains("id=\"Txt_WORHDTM_WO_NO\" value=\"WO-0003\"",sPage);
		Assert.Contains("id=\"Txt_WORDTLM_ITEM_NO\" value=\"RM-001\"",sPage);
		// A posted value overrides an empty link parameter.
		Assert.Contains("id=\"Txt_WORHDTM_WO_NO\" value=\"WO-0002\"",Post(SCREEN + "DEMO&lnk_WORHDTM_WO_NO=","Txt_WORHDTM_WO_NO=WO-0002"));
	}

	[Fact]
	public void LookupListsDistinctValuesAndRefusesOtherFields()
	{
		string sLookup = PAGES + "Browser.ashx?Txt_FIELD=Txt_WORHDTM_ITEM_NO&ACTIVE_FIELD=WORHDTM.ITEM_NO";
		string sList = Get(sLookup + "&Txt_Value=FG");
		// FG matches two distinct items and FG-2 only one, while a semicolon in ACTIVE_FIELD must
		// be refused.
		Assert.Equal(2,Regex.Matches(sList,"ZZPick").Count);
		InOrder(sList,"ZZPick('Txt_WORHDTM_ITEM_NO','FG-100')","ZZPick('Txt_WORHDTM_ITEM_NO','FG-200')");
		Assert.Equal(1,Regex.Matches(Get(sLookup + "&Txt_Value=FG-2"),"ZZPick").Count);
		Assert.Throws<WebException>(() => Get(sLookup + ";DROP&Txt_Value=FG"));
	}

	[Fact]
	public void PhoneToolbarHasNoPreview()
	{
		WebClient objClient = new WebClient();
		// A phone user agent must remove Preview from the toolbar while keeping Search and Cancel
		// in order.
		objClient.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Linux; Android 14) Mobile Safari/537.36";
		string sPage = objClient.DownloadString(SCREEN + "DEMO");
		InOrder(sPage,"value=\"Search\"","value=\"Cancel\"");
		Assert.DoesNotContain("value=\"Preview\"",sPage);
	}
}
