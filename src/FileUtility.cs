/*
 * Wraps System.IO directory and file operations so that each returns true or false, with most
 * exceptions caught and reported as false. The move methods first try a native move and fall back
 * to a copy followed by a delete, using CopyDirectory, CopyFile, DeleteDirectory and DeleteFile.
 * Both delete methods retry up to three times, sleeping one second after each IOException. The
 * class holds no state, so its methods can be called in any order, and Dispose does nothing.
 */
using System;
using System.IO;
using System.Threading;

namespace LogGatherTool
{
    /// <summary>
    /// ファイルユーティリティクラス
    /// </summary>
    public class FileUtility : IDisposable
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileUtility()
        {
            
        }

        /// <summary>
        /// Dispose(デストラクタ)
        /// </summary>
        public void Dispose()
        {


        }

        /// <summary>
        /// ディレクトリ作成
        /// </summary>
        /// <param name="inPath">ディレクトリパス</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        public bool CreateDirectory(string inPath)
        {
            // A directory that already exists counts as success, so repeated calls for the same
            // path all return true.
            if (Directory.Exists(inPath))
            {
                return true;
            }

            bool ret = false;
            // Any exception, such as one from an invalid path, a null path or denied access, is
            // swallowed and leaves ret false.
            try
            {
                Directory.CreateDirectory(inPath);
                ret = true;
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// ディレクトリ削除
        /// </summary>
        /// <param name="inPath">ディレクトリパス</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        public bool DeleteDirectory(string inPath)
        {
            // 待機する。                
            for (int i = 0; i < 3; ++i)
            {
                // This check runs on every attempt, so a directory that disappears while the loop
                // is waiting also counts as success.
                if (!Directory.Exists(inPath))
                {
                    return true;
                }
                try
                {
                    // The recursive flag removes all contents as well; without it, a non-empty
                    // directory would throw.
                    Directory.Delete(inPath, true);
                    return true;
                }
                catch (IOException)
                {
                    // An IOException, typically from a file still in use, waits one second before
                    // the next attempt. The wait also follows the third failure, so the method
                    // gives up after about three seconds.
                    Thread.Sleep(1000);
                }
                catch
                {
                    // Any other exception, such as a permission error, ends the retries at once
                    // because waiting would not change the result.
                    break;
                }
            }
            
            return false;
        }

        /// <summary>
        /// ディレクトリコピー
        /// </summary>
        /// <param name="inSrcPath">コピー元ディレクトリパス</param>
        /// <param name="inDstPath">コピー先ディレクトリパス</param>
        /// <param name="inOverWrite">false:コピー対象が存在していた場合は失敗、true:コピー対象があっても上書き</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        /// <affects>
        /// ディレクトリのコピー
        /// </affects>
        public bool CopyDirectory(string inSrcPath, string inDstPath, bool inOverWrite)
        {
            // コピー元ディレクトリが存在しない場合は処理失敗。
            if (!Directory.Exists(inSrcPath))
            {
                return false;
            }

            // 上書きしないのに、コピー先ディレクトリが存在する場合、処理失敗。
            if (!inOverWrite && Directory.Exists(inDstPath))
            {
                // When overwriting is off, an existing destination fails before anything is
                // copied.
                return false;
            }

            // コピー先がなければ、コピー先を作成する。
            if (!Directory.Exists(inDstPath) && !CreateDirectory(inDstPath))
            {
                return false;
            }
            
            // コピー元のディレクトリをスキャンし、
            // コピー先にディレクトリが存在しない場合は、ディレクトリを作成する
            string[] subDirs = Directory.GetDirectories(inSrcPath, "*.*", SearchOption.AllDirectories);
            // Subdirectories are recreated before the files are copied so that empty directories
            // also appear in the destination. Exceptions from GetDirectories and GetFiles are not
            // caught in this method and reach the caller.
            foreach (string c in subDirs)
            {
                // The relative path is found by cutting off the source prefix. For example, source
                // C:\logs and c = C:\logs\a\b give \a\b, which the Trim turns into a\b, so cpath
                // becomes D:\out\a\b when the destination is D:\out.
                string name = c.Substring(inSrcPath.Length).Trim(Path.DirectorySeparatorChar);
                string cpath = Path.Combine(inDstPath, name);
                if (!Directory.Exists(cpath))
                {
                    if (!CreateDirectory(cpath))
                    {
                        return false;
                    }
                }
            }

            // コピー元のファイルをコピーする
            string[] files = Directory.GetFiles(inSrcPath, "*.*", SearchOption.AllDirectories);
            foreach (string srcFile in files)
            {
                string dstFile = srcFile.Substring(inSrcPath.Length).Trim(Path.DirectorySeparatorChar);
                string dstFilePath = Path.Combine(inDstPath, dstFile);
                // Copying stops at the first file that fails, and the files already copied stay in
                // the destination.
                if (!CopyFile(srcFile, dstFilePath, inOverWrite))
                {
                    return false; 
                }
            }
            
            return true;
        }

        /// <summary>
        /// ディレクトリ移動
        /// </summary>
        /// <param name="inSrcPath">移動元ディレクトリパス</param>
        /// <param name="inDstPath">移動先ディレクトリパス</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        /// <affects>
        /// ディレクトリの移動
        /// </affects>
        /// <remarks>
        /// ドライブ跨ぎが絡むと動かないので、Copy→Deleteの流れを保険としてつける。
        /// </remarks>
        public bool MoveDirectory(string inSrcPath, string inDstPath)
        {

            // 移動元ディレクトリが存在しない場合は処理失敗。
            if (!Directory.Exists(inSrcPath))
            {
                return false;
            }

            // 移動先ディレクトリが存在する場合、処理失敗。
            if (Directory.Exists(inDstPath))
            {
                // Unlike CopyDirectory, an existing destination is always rejected here, because a
                // move never merges into another directory.
                return false;
            }
            
            // 失われる日時があるので、まず移動してみて、
            // 移動失敗したらしょーがないからCopyDelする
            bool ret = false;
            try
            {
                // Directory.Move throws when the source and destination are on different volumes,
                // or when the directory is locked. Any such failure leads to the copy-and-delete
                // path below.
                Directory.Move(inSrcPath, inDstPath);
                ret = true;
            }
            catch
            {
            }
            
            if (ret)
            {
                return true;
            }

            //
            // 移動失敗したのでCopyDelしてみる
            //

            // コピー＆削除
            if (!CopyDirectory(inSrcPath, inDstPath, false))
            {
                // The copy runs without overwrite because the destination was just checked as
                // absent. A failed copy may leave a partial destination while the source stays
                // intact.
                return false;
            }
            
            // コピー元を削除
            if (!DeleteDirectory(inSrcPath))
            {
                // If the delete fails, the data exists in both places and the caller still gets
                // false.
                return false;
            }


            return true;
        }


        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="inPath">ファイルパス</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        public bool DeleteFile(string inPath) {

            // 待機する。
            for (int i = 0; i < 3; ++i)
            {
                // As in DeleteDirectory, a file that is already gone counts as success, even
                // partway through the retries.
                if (!File.Exists(inPath))
                {
                    return true;
                }
                try
                {
                    File.Delete(inPath);
                    return true;
                }
                catch (IOException)
                {
                    // A locked file gets up to three attempts, each followed by a one-second wait.
                    Thread.Sleep(1000);
                }
                catch
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// ファイルコピー
        /// </summary>
        /// <param name="inSrcPath">コピー元ファイルパス</param>
        /// <param name="inDstPath">コピー先ファイルパス</param>
        /// <param name="inOverWrite">false:上書きしない true:上書きする</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        /// <affects>
        /// ファイルのコピー
        /// </affects>
        public bool CopyFile(string inSrcPath, string inDstPath, bool inOverWrite)
        {

            // コピー元ファイルが存在しない場合は処理失敗。
            if (!File.Exists(inSrcPath))
            {
                return false;
            }

            // ファイルが上書きされない設定の場合は、
            // コピー先にファイルが存在したらエラーリターンする
            if (!inOverWrite && File.Exists(inDstPath))
            {
                // When overwriting is off, an existing destination file fails here without calling
                // File.Copy.
                return false;
            }

            bool ret = false;
            try
            {
                // 存在しなければ、ディレクトリを作成する
                string dir = Path.GetDirectoryName(inDstPath);
                // Missing parent directories are created, so a file can be copied into a path that
                // does not exist yet.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // File.Copy receives the same overwrite flag, so a file that appears between the
                // check above and this call still makes the copy fail when overwriting is off.
                File.Copy(inSrcPath, inDstPath, inOverWrite);
                ret = true;
            }
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// ファイル移動
        /// </summary>
        /// <param name="inSrcPath">移動元ファイルパス</param>
        /// <param name="inDstPath">移動先ファイルパス</param>
        /// <returns>true:処理成功 false:処理失敗</returns>
        /// <affects>
        /// ファイルの移動
        /// </affects>
        /// <remarks>
        /// ドライブ跨ぎが絡むと動かないので、Copy→Deleteの流れを保険としてつける。
        /// </remarks>
        public bool MoveFile(string inSrcPath, string inDstPath)
        {

            // 移動元ファイルが存在しない場合は処理失敗。
            if (!File.Exists(inSrcPath))
            {
                return false;
            }

            // 移動先ファイルが存在する場合、処理失敗。
            if (File.Exists(inDstPath))
            {
                // An existing destination is always rejected, which matches MoveDirectory.
                return false;
            }

            // 失われる日時があるので、まず移動してみて、
            // 移動失敗したらしょーがないからCopyDelする
            bool ret = false;
            try
            {
                // File.Move fails for reasons such as a locked file or a cross-volume move, and
                // any exception here leads to the copy-and-delete path.
                File.Move(inSrcPath, inDstPath);
                ret = true;
            }
            catch
            {
            }

            if (ret)
            {
                return true;
            }

            //
            // 移動失敗したのでCopyDelしてみる
            //

            // コピー＆削除
            if (!CopyFile(inSrcPath, inDstPath, false))
            {
                // The copy runs without overwrite because the destination was already confirmed
                // absent.
                return false;
            }
            
            // コピー元を削除
            if (!DeleteFile(inSrcPath))
            {
                // If the source cannot be deleted, the copy stays in the destination and false is
                // returned, so the file then exists in both places.
                return false;
            }

            return true;
        }
    }
}
