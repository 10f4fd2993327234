using System.Collections.Specialized;
using System.Net;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

public class ScreenTests
{
	const string SCREEN = "http://127.0.0.1:8080/UPl/UID22009A.aspx?ZZLiveBlock=";

	static string Get(string sUrl)
	{
		return new WebClient().DownloadString(sUrl);
	}

	static string Post(string sUrl,params string[] sValues)
	{
		NameValueCollection objValues = new NameValueCollection();
		for(int i = 0;i < sValues.Length;i += 2)
		{
			objValues[sValues[i]] = sValues[i + 1];
		}
		return new WebClient().Encoding.GetString(new WebClient().UploadValues(sUrl,objValues));
	}

	static long CacheRows()
	{
		using(SqliteConnection objConnection = new SqliteConnection("Data Source=../../web/App_Data/ERP.db"))
		{
			objConnection.Open();
			return (long)new SqliteCommand("SELECT COUNT(*) FROM ZZCACHEM",objConnection).ExecuteScalar();
		}
	}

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
		Assert.DoesNotContain("ZZBrowser('WORDTLM",sPage);
		Assert.DoesNotMatch("<tr>[^<]*<td>Date</td>",sPage.Substring(sPage.IndexOf("Txt_WORHDTM_WO_DATE_FM")));
	}

	[Fact]
	public void RefusalsShowTheirMessageAndNoForm()
	{
		string[,] sCases = {{"NOSUCH","timed out"},{"AWAY","not signed in from this address"},{"GUEST","no right to open"}};
		for(int i = 0;i < 3;i++)
		{
			string sPage = Get(SCREEN + sCases[i,0]);
			Assert.Contains(sCases[i,1],sPage);
			Assert.DoesNotContain("Txt_LOGON_CACHE",sPage);
		}
		long lRows = CacheRows();
		string sSearch = Post(SCREEN + "GUEST","ZZEventStatus","SEARCH","Txt_WORHDTM_PLANT_CODE","P1");
		Assert.Contains("no right to open",sSearch);
		Assert.DoesNotContain("<table id=\"QID22009A\"",sSearch);
		Assert.Equal(lRows,CacheRows());
	}
}
