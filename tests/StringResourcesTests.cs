/*
 * Checks how StringResources chooses its language: it writes the Host and Client setting XML under
 * CommonApplicationData, reads the choice back, and compares the Cancel text. The Host setting
 * wins, then the Client setting, and English is the default. Each case restores the folder as it
 * found it.
 */
using System;
using System.IO;
using Xunit;

namespace LogGatherTool.Tests
{
    public class StringResourcesTests
    {
        // On Mono CommonApplicationData is /usr/share; each test puts back what it changes there.
        private static readonly string Company = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PathHost.COMPANY_NAME);
        private static readonly string HostFile = Path.Combine(Company, PathHost.PRODUCT_NAME, "Host", "Settings", "CommonSetting.xml");
        private static readonly string ClientFile = Path.Combine(Company, PathHost.PRODUCT_NAME, "Client", "Setting", "ClientSetting.xml");

        /// <summary>
        /// "ja" with Deutsch still gives Japanese, so a bare language code in the Host file is
        /// enough to win over the Client file.
        /// </summary>
        [Theory]
        [InlineData("ja-JP", null, "キャンセル")]
        [InlineData(null, "Deutsch", "Abbrechen")]
        [InlineData("ja", "Deutsch", "キャンセル")]
        [InlineData("<", "Deutsch", "Abbrechen")] // the Host file is no XML
        [InlineData(null, null, "Cancel")]
        public void HostSettingFirstThenClientSettingElseEnglish(string inHostLanguage, string inClientLanguage, string inCancelText)
        {
            // The existing state is saved first so the finally block can restore it.
            bool hadCompany = Directory.Exists(Company);
            string host = File.Exists(HostFile) ? File.ReadAllText(HostFile) : null;
            string client = File.Exists(ClientFile) ? File.ReadAllText(ClientFile) : null;
            try
            {
                Put(HostFile, inHostLanguage == null ? null : "<AdminSettingModel><Language>" + inHostLanguage + "</Language></AdminSettingModel>");
                Put(ClientFile, inClientLanguage == null ? null : "<ClientAdminSetting><BasicSetting><SelectLanguage>" + inClientLanguage + "</SelectLanguage></BasicSetting></ClientAdminSetting>");

                // Language is static and Get reads it, which is why the finally block resets it
                // for later tests.
                StringResources.Language = StringResources.GetLanguageFromSetting();

                Assert.Equal(inCancelText, StringResources.Get(StringResources.RES_CANCEL));
            }
            finally
            {
                StringResources.Language = StringResources.LanguageEnum.English;
                // If the folder existed, each file is restored; a file that was absent is deleted
                // again, since Put treats null as delete. Otherwise the whole folder this test
                // created is removed.
                if (hadCompany)
                {
                    Put(HostFile, host);
                    Put(ClientFile, client);
                }
                else if (Directory.Exists(Company))
                {
                    Directory.Delete(Company, true);
                }
            }
        }

        /// <summary>
        /// A null text deletes the file if it exists; any other text creates the folders and
        /// overwrites the file.
        /// </summary>
        private static void Put(string inPath, string inText)
        {
            if (inText != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(inPath));
                File.WriteAllText(inPath, inText);
            }
            else if (File.Exists(inPath))
            {
                File.Delete(inPath);
            }
        }
    }
}
