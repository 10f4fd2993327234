/*
 * Provides shared helpers. VContexts is a case-insensitive map from string to object with getters
 * that return defaults. ZZGeneral reads the current HTTP request and app settings, and so works
 * only while a request is running. ZZTrace writes tagged lines to standard error, and Util loads
 * an assembly from a file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;

namespace Ixlelin.Framework.Util
{
	public class VContexts:Dictionary<string,object>
	{
		public VContexts():base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// Reads the key and value attributes of every add element at any depth, and a later
		/// duplicate key overwrites an earlier one.
		/// </summary>
		public VContexts(string sXml):this()
		{
			XmlDocument objXml = new XmlDocument();
			objXml.LoadXml(sXml);
			foreach(XmlElement objAdd in objXml.GetElementsByTagName("add"))
			{
				this[objAdd.GetAttribute("key")] = objAdd.GetAttribute("value");
			}
		}

		public string getValue(string sName)
		{
			object objValue;
			// A missing key gives "", and a present null also gives "".
			return TryGetValue(sName,out objValue)==true ? Convert.ToString(objValue) : "";
		}

		public int getInteger(string sName)
		{
			string sValue = getValue(sName);
			// A missing key gives 0 by way of the empty string, and a non-numeric value throws
			// FormatException.
			return sValue=="" ? 0 : Convert.ToInt32(sValue);
		}
	}

	public static class ZZGeneral
	{
		public static string XRequest(string sName)
		{
			return HttpContext.Current.Request[sName] ?? "";
		}

		public static string XUID()
		{
			return Guid.NewGuid().ToString("N");
		}

		public static string IPAddress()
		{
			return HttpContext.Current.Request.UserHostAddress;
		}

		public static string DbName()
		{
			// A non-empty 'd' value in the request overrides the DbName app setting.
			return XRequest("d")!="" ? XRequest("d") : ConfigurationManager.AppSettings["DbName"];
		}

		public static bool IsMobile()
		{
			// Matches any user agent containing 'Mobi', and a missing agent counts as not mobile.
			return (HttpContext.Current.Request.UserAgent ?? "").Contains("Mobi");
		}

		public static StringBuilder ReadStream(string sPath)
		{
			return new StringBuilder(File.ReadAllText(sPath));
		}

		public static string XUrlEncode(string sValue)
		{
			return HttpUtility.UrlEncode(sValue);
		}
	}

	public static class ZZTrace
	{
		public static void Debug(string sFile,object objValue)
		{
			Console.Error.WriteLine(sFile + " DEBUG " + objValue);
		}

		public static void Error(string sFile,string sValue)
		{
			Console.Error.WriteLine(sFile + " ERROR " + sValue);
		}
	}

	public static class Util
	{
		public static Assembly ReadAssembly(string sPath)
		{
			return Assembly.Load(File.ReadAllBytes(sPath));
		}
	}
}
