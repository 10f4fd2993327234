// Stand-in for the report engine behind the "ll" printable document: it writes the rows as an HTML
// page under Temp, titled by the first line of the layout file.
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using Ixlelin.Framework.Util;

public class LLDocument:Ixlelin.Framework.PrintableDocument
{
	public override void Execute()
	{
		string sTitle = HttpUtility.HtmlEncode(File.Exists(Template)==true ? File.ReadAllLines(Template)[0] : UID_CODE);
		StringBuilder sb = new StringBuilder("<html><head><title>" + sTitle + "</title></head><body><h1>" + sTitle + "</h1><table border=\"1\"><tr>");
		foreach(DataColumn objColumn in WXFLite.Columns)
		{
			sb.Append("<th>" + HttpUtility.HtmlEncode(objColumn.ColumnName) + "</th>");
		}
		foreach(DataRow objRow in WXFLite.Rows)
		{
			sb.Append("</tr><tr>");
			foreach(object objItem in objRow.ItemArray)
			{
				sb.Append("<td>" + HttpUtility.HtmlEncode(objItem.ToString()) + "</td>");
			}
		}
		Directory.CreateDirectory(Path.Combine(APP_PATH,"Temp"));
		FileUrl = Path.Combine(APP_PATH,"Temp",UID_CODE + "_" + ZZGeneral.XUID() + ".htm");
		File.WriteAllText(FileUrl,sb.Append("</tr></table></body></html>").ToString());
	}
}
