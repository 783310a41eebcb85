/*
 * Entry point: sets the UI language, reads an optional target zip path from the command line, and
 * otherwise asks for one with a save dialog. MainForm runs only if a path ends up chosen.
 */
using System;
using System.Windows.Forms;

namespace LogGatherTool
{
	static class Program
	{
		/// <summary>
		/// Becomes true only when -zippath supplies a path.
		/// </summary>
		private static bool _silent = false;
		private static string _zipPath = string.Empty;

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] inArgv)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// Set Language
			StringResources.Language = StringResources.GetLanguageFromSetting();

			// Parse commandline
			ParseCommandLine(inArgv);

			// Callされていない場合でも作成先を指定できる
			if ( string.IsNullOrEmpty(_zipPath) )
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "Compress Files(*.zip)|*.zip";
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				saveFileDialog.FileName = GenerateFileName();

				// If the dialog is cancelled, _zipPath stays empty, so the check below skips the
				// form and the program exits.
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					_zipPath = saveFileDialog.FileName;
				}

				saveFileDialog.Dispose();
			}

			if (!string.IsNullOrEmpty(_zipPath))
			{
				Application.Run(new MainForm(_zipPath, _silent));
			}

		} // End of Main


		private static void ParseCommandLine(string[] inArgv)
		{
			for (int i = 0; i < inArgv.Length; i++)
			{
				// The match ignores case, so "-ZipPath out.zip" also works; if the option is
				// repeated, the last value wins.
				if (inArgv[i].ToLower() == "-zippath")
				{
					// Steps past the value so it is not tested as an option; a trailing -zippath
					// with no value is ignored.
					i++;
					if (i < inArgv.Length)
					{
						_zipPath = inArgv[i];
						_silent = true;
					}
				}
			}

		} // End of ParseCommandLine


		private static string GenerateFileName()
		{
			DateTime now = System.DateTime.Now;
			// Numbers are zero-padded, giving a name like pc_<machine>_yyyyMMdd_HHmmss.log.zip,
			// where a month of 3 becomes 03.
			return string.Format("pc_{0}_{1:D4}{2:D2}{3:D2}_{4:D2}{5:D2}{6:D2}.log.zip",
				System.Environment.MachineName, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);

		} // End of GenerateFileName

	} // End of Class
} // End of Namespace
