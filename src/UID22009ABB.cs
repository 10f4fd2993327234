/*
 * Builds and runs the result query for a work-order materials screen, joining order headers to
 * their lines. Each filled request field adds one condition, and the list of columns that may be
 * filtered comes from ZUPRGDTM for UID22009A. The filled WXFLite takes FileName as its TableName,
 * which XDataCache.Write needs in order to serialise it.
 */
using System;
using Dot.StreamObject;
using Ixlelin.Framework;
using Ixlelin.Framework.Util;

namespace Ixlelin.UserPanel
{
	public class UID22009ABB
	{
		public string FileName = "";
		public string ZZLiveBlock = "";
		public string ZZLOGON_ID = "";
		public StreamContext Trans;
		public WXFLite WXFLite;

		/// <summary>
		/// Runs QID22009A with a condition for each filled filter field of the screen.
		/// </summary>
		public void Process()
		{
			string sSQL = "SELECT WORHDTM.WO_NO, WORHDTM.WO_DATE, WORHDTM.PLANT_CODE, WORHDTM.ITEM_NO, WORHDTM.WO_QTY, WORDTLM.SEQ_NO, "
				+ "WORDTLM.ITEM_NO AS MTL_ITEM_NO, WORDTLM.REQ_QTY FROM WORHDTM INNER JOIN WORDTLM ON WORDTLM.WO_NO = WORHDTM.WO_NO WHERE 1=1";
			VContexts objParameters = new VContexts();
			// Each column can be filtered through Txt_TABLE_COLUMN_FM (>=), _TO (<=) and the bare
			// name (=). Filling WO_DATE_FM and WO_DATE_TO adds 'AND WORHDTM.WO_DATE >= @P0 AND
			// WORHDTM.WO_DATE <= @P1'.
			string[,] sRules = {{"_FM",">="},{"_TO","<="},{"","="}};
			QueryRows rs = new QueryRows(Trans);
			rs.CommandText = "SELECT TABLE_NAME,COLUMN_NAME FROM ZUPRGDTM WHERE UID_CODE = 'UID22009A' AND ACTIVE_BIT<>0 AND TABLE_NAME<>'VARIABLE' ORDER BY ORDINAL";
			rs.Open();
			while(!rs.EOF)
			{
				string sColumn = rs.getValue("TABLE_NAME") + "." + rs.getValue("COLUMN_NAME");
				string sField = "Txt_" + rs.getValue("TABLE_NAME") + "_" + rs.getValue("COLUMN_NAME");
				for(int i = 0;i < 3;i++)
				{
					string sValue = ZZGeneral.XRequest(sField + sRules[i,0]);
					if(sValue!="")
					{
						// The parameter number is the count before the value is added, so names
						// run @P0, @P1 and so on in order. Request values stay parameters, and
						// only table and column names from ZUPRGDTM enter the SQL text.
						sSQL += " AND " + sColumn + " " + sRules[i,1] + " @P" + objParameters.Count;
						objParameters["@P" + objParameters.Count] = sValue;
					}
				}
				rs.MoveNext();
			}
			WXFLite = new WXFLite();
			WXFLite.TableName = FileName;
			Trans.Fill(WXFLite,sSQL + " ORDER BY WORHDTM.WO_NO, WORDTLM.SEQ_NO",objParameters);
		}
	}
}
