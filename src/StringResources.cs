/*
 * Supplies UI strings in English, Japanese or German from a table that the static constructor
 * builds once, keyed by the constant IDs. Get picks the column that matches the static Language
 * property, which starts as English. GetLanguageFromSetting works out a language from two XML
 * settings files under the common application data folder and prefers the host file over the
 * client file. It only returns the result, so the caller must assign it to Language before the
 * strings follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;

namespace LogGatherTool
{
    public class StringResources
    {
        // 言語
        public enum LanguageEnum : int
        {
            English,
            Japanese,
            Deutsch,
        }
        /// <summary>
        /// The static constructor fills this and it is only read afterwards; each value holds the
        /// three translations for one ID.
        /// </summary>
        private static readonly Dictionary<string, Entry> resources = new Dictionary<string, Entry>();

        public const string RES_TITLE = "res_title";
        public const string RES_CANCEL = "res_cancel";
        public const string MSG_GATHERING = "msg_gathering";
        public const string MSG_COMPLETED = "msg_completed";
        public const string MSG_ABORTED = "msg_aborted";
        public const string MSG_FAILED = "msg_failed";
        public const string MSG_CANCELING = "msg_canceling";
        public const string MSG_PARTIAL_COMPLETED = "msg_partial_completed";

        /// <summary>
        /// 文字列取得
        /// </summary>
        /// <param name="inID"></param>
        /// <returns></returns>
        public static string Get(string inID)
        {
            // The dictionary indexer throws KeyNotFoundException for any ID the static constructor
            // did not add, so only the constants below or "--" are valid.
            var entry = resources[inID];

            switch ( Language )
            {
            // Any Language value other than Japanese or Deutsch, including one cast from an
            // out-of-range integer, falls back to the English text.
            default:                return entry.English;
            case LanguageEnum.Japanese: return entry.Japanese;
            case LanguageEnum.Deutsch:  return entry.Deutsch;
            }
        }

        /// <summary>
        /// 実行中の言語を取得する
        /// </summary>
        /// <returns></returns>
        public static LanguageEnum GetLanguageFromSetting()
        {
            // デフォルトは英語
            LanguageEnum ret = LanguageEnum.English;
            // Host 設定
            LanguageEnum lang;
            // The client file is read only when the host file is missing or unreadable, or names
            // an unsupported language; when both fail the result stays English.
            if ( GetHostLanguageSetting(out lang) )
            {
                ret = lang;
            }
            // Client 設定
            else if ( GetClientLanguageSetting(out lang) )
            {
                ret = lang;
            }

            return ret;
        }
        /// <summary>
        /// Host 設定
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        private static bool GetHostLanguageSetting(out LanguageEnum lang)
        {
            bool ret = false;
            // lang is assigned before any return, as an out parameter requires, but it only counts
            // when true is returned.
            lang = LanguageEnum.English;

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"QualaTo\xSync Classroom\Host\Settings\CommonSetting.xml");
            if ( File.Exists(path) )
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the loader does not fetch external DTDs or entities that
                    // the file references.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(path);
                    // The node text is parsed as a culture name and cut down to its two-letter
                    // code. For example, "ja-JP" becomes "ja" and maps to Japanese, while "fr-FR"
                    // becomes "fr", matches nothing and returns false. A missing node gives a null
                    // reference and an unknown culture name throws; both end in the catch below.
                    string sLang = new CultureInfo(xmlDoc.SelectSingleNode("AdminSettingModel/Language").InnerText).TwoLetterISOLanguageName;
                    if ( string.Compare(sLang, "ja", true) == 0 )
                    {
                        lang = LanguageEnum.Japanese;
                        ret = true;
                    }
                    else if ( string.Compare(sLang, "en", true) == 0 )
                    {
                        lang = LanguageEnum.English;
                        ret = true;
                    }
                    else if ( string.Compare(sLang, "de", true) == 0 )
                    {
                        lang = LanguageEnum.Deutsch;
                        ret = true;
                    }
                }
                catch ( Exception )
                {
                }
            }
            // Any exception while loading or parsing leaves ret false, so a broken file counts the
            // same as an absent one.
            return ret;
        }
        private static bool GetClientLanguageSetting(out LanguageEnum lang)
        {
            bool ret = false;
            lang = LanguageEnum.English;

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"QualaTo\xSync Classroom\Client\Setting\ClientSetting.xml");
            if ( File.Exists(path) )
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(path);
                    // Unlike the host file, this file stores the language as a full English name,
                    // compared without regard to case, so "japanese" matches Japanese. A missing
                    // node throws, is caught and returns false.
                    string sLang = xmlDoc.SelectSingleNode("ClientAdminSetting/BasicSetting/SelectLanguage").InnerText;
                    if ( string.Compare(sLang, "Japanese", true) == 0 )
                    {
                        lang = LanguageEnum.Japanese;
                        ret = true;
                    }
                    else if ( string.Compare(sLang, "English", true) == 0 )
                    {
                        lang = LanguageEnum.English;
                        ret = true;
                    }
                    else if ( string.Compare(sLang, "Deutsch", true) == 0 )
                    {
                        lang = LanguageEnum.Deutsch;
                        ret = true;
                    }
                }
                catch ( Exception )
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// Holds one ID's three translations; they cannot change after construction because the
        /// setters are private.
        /// </summary>
        public class Entry
        {
            public Entry(string inEnglish, string inJapanese, string inDeutsch)
            {
                English  = inEnglish;
                Japanese = inJapanese;
                Deutsch  = inDeutsch;
            }

            public string English  { get; private set; }
            public string Japanese { get; private set; }
            public string Deutsch  { get; private set; }
        }

        /// <summary>
        /// Static and shared by every caller, so changing it affects every later Get call.
        /// </summary>
        public static LanguageEnum Language { get; set; } = LanguageEnum.English;

        /// <summary>
        /// Runs before the first use of any static member, so the table is complete before Get can
        /// read it.
        /// </summary>
        static StringResources()
        {
            // The "--" ID returns the same text in every language.
            resources["--"] = new Entry("--", "--", "--");
            resources[RES_TITLE]            = new Entry("Log Gather Tool",                                                               "ログ収集ツール",                                                        "Protokollierungstool");
            resources[RES_CANCEL]           = new Entry("Cancel",                                                                        "キャンセル",                                                                "Abbrechen");
            resources[MSG_GATHERING]        = new Entry("Gathering information now...\r\nIt may takes about 5 minutes to finish this process.", "ログ情報収集しています・・・\r\n情報収集はおよそ5分ぐらいかかります。",              "Protokollinformationen werden erfasst ... \r\nDas Erfassen von Informationen dauert ca. 5 Minuten.");
            resources[MSG_COMPLETED]        = new Entry("Completed.",                                                                    "ログ収集処理が正常に終了しました。",                                             "Die Protokollierung wurde normal beendet.");
            resources[MSG_ABORTED]          = new Entry("Operation Aborted.",                                                            "ログ収集処理が中断されました。",                                                 "Die Protokollierung wurde unterbrochen.");
            resources[MSG_FAILED]           = new Entry("Failed",                                                                        "ログ収集処理が失敗しました。",                                                   "Die Protokollierung ist gescheitert.");
            resources[MSG_CANCELING]        = new Entry("Cancelling log collection in progress...",                                      "ログ収集処理のキャンセル中・・・",                                               "Die Protokollierung wird abgebrochen...");
            resources[MSG_PARTIAL_COMPLETED]= new Entry("Log files collected, but part log files could not be collect.",                "ログを収集しましたが、一部のログが収集できませんでした。",                      "Protokolle wurden gesammelt, aber einige Protokolle konnten nicht gesammelt werden.");
        }
    }
}
