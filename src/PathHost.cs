/*
 * Builds the host-side folder paths. Each path joins a system special folder with the same
 * company, product and Host segments. ExcludePathArray holds folder names to leave out of the
 * output.
 */
using System;
using System.IO;

namespace LogGatherTool
{
	public class PathHost
	{
		public const string COMPANY_NAME = "QualaTo";
		public const string PRODUCT_NAME = "xSync Classroom";
		public const string HOST = "Host";

		//
		// 出力対象フォルダの除外パス
		//
		public static readonly string[] ExcludePathArray = new string[] { "Content Cache", "Data Cache", "TabletLearning", "TabletLearnig" };

		/// <summary>
		/// Returns the location to store the User Store &lt;ProgramData&gt;\PioneerVC\xSync Classroom\Host directory
		/// </summary>
		/// <returns></returns>
		public static string GetAllUsersProfilePath()
		{
			// Machine-wide data folder, shared by all users.
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				COMPANY_NAME,
				PRODUCT_NAME,
				HOST);
		}

		public static string GetBinPath()
		{
			// Install folder under Program Files, not under a per-user location.
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), // 32bit OSのためProgramFiles( X86 ) 不要
				COMPANY_NAME,
				PRODUCT_NAME,
				HOST);
		}

		public static string GetAppDataPath()
		{
			// Roaming per-user application data for whichever user runs the tool.
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				COMPANY_NAME,
				PRODUCT_NAME,
				HOST);
		}
	}
}
