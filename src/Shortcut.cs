/*
 * Reads the properties of a shortcut file through a late-bound COM shell object created from a
 * fixed CLSID. The constructor creates the shell object once. Each Load releases the previous
 * shortcut object, has the shell open the given path and copies the shortcut's fields into plain
 * properties. Dispose releases both COM objects; Load after Dispose fails because the shell
 * reference is then null.
 */
using System;
using System.Runtime.InteropServices;

namespace LogGatherTool
{
    /// <summary>
    /// ショートカットファイルを読みだす
    /// </summary>
    public class Shortcut : IDisposable
    {
        private dynamic _shell;   // シェル
        private dynamic _shortcut; // ショートカット

        public Shortcut()
        {
            Type shellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            _shell = Activator.CreateInstance(shellType);
        }

        /// <summary>
        /// ショートカットを開放する
        /// </summary>
        public void Dispose()
        {
            // The shortcut object is released before the shell that produced it, and both fields
            // are nulled so a second Dispose does nothing.
            DisposeShortcut();

            if ( _shell != null )
            {
                Marshal.FinalReleaseComObject(_shell);
                _shell = null;
            }
        }

        public string Description { get; set; } // 説明
        public string TargetPath  { get; set; } // ターゲット
        public string Arguments   { get; set; } // 引数
        public string WorkingDirectory { get; set; } // 開始
        public string IconLocation{ get; set; } // アイコン
        public string Hotkey      { get; set; } // Hotkey
        public int    WindowStyle { get; set; } // ウィンドウスタイル

        public void Load(string inPath)
        {
            // Releasing any earlier shortcut first lets one instance read several files in turn
            // without keeping old COM references alive.
            DisposeShortcut();

            _shortcut = _shell.CreateShortcut(inPath);

            // Values are copied here, so the properties keep them after the COM object is
            // released.
            Description      = (string)_shortcut.Description;
            TargetPath       = (string)_shortcut.TargetPath;
            Arguments        = (string)_shortcut.Arguments;
            WorkingDirectory = (string)_shortcut.WorkingDirectory;
            IconLocation     = (string)_shortcut.IconLocation;
            Hotkey           = (string)_shortcut.Hotkey;
            WindowStyle      = (int)_shortcut.WindowStyle;
        }

        private void DisposeShortcut()
        {
            if (_shortcut != null)
            {
                Marshal.FinalReleaseComObject(_shortcut);
                _shortcut = null;
            }
        }
    }
}
