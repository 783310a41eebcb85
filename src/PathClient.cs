using System;
using System.IO;

namespace LogGatherTool
{
	/// <summary>
	/// Client folders all end in company, product and Client below a system folder.
	/// </summary>
	public class PathClient
	{
		public const string COMPANY_NAME = "QualaTo";
		public const string PRODUCT_NAME = "xSync Classroom";
		public const string CLIENT = "Client";
		public const string BIN = "Bin";

		//
		// 出力対象フォルダの除外パス
		//
		public static readonly string[] ExcludePathArray = new string[] { BIN, "Data" };

		/// <summary>
		/// Indicates the path for Client (per machine)
		/// </summary>
		public static string GetClientCommonPath()
		{
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				COMPANY_NAME,
				PRODUCT_NAME,
				CLIENT);
		}

		/// <summary>
		/// Indicates the path for Client Bin (per machine)
		/// </summary>
		public static string GetClientCommonBinPath()
		{
			// Bin sits inside the per-machine Client folder; BIN is also listed in
			// ExcludePathArray.
			return Path.Combine(
				GetClientCommonPath(),
				BIN);
		}

		/// <summary>
		/// Indicates the path where the Client persisted per-user data is installed
		/// </summary>
		public static string GetClientUserPath()
		{
			// Same layout as the per-machine path, but under the per-user ApplicationData folder.
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				COMPANY_NAME,
				PRODUCT_NAME,
				CLIENT);
		}
	}
}
