using Microsoft.Win32;
using System;
using System.Globalization;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Security;

namespace zenroTia.LogonSimulator.Checks
{
    class ChecksHelper {
        [DllImport("kernel32.dll")]
        private static extern int GetSystemDefaultLCID();

        private static readonly String CCM64BitKey = "Software\\WOW6432Node\\Citrix\\ICA Client\\CCM";
        private static readonly String CCM32BitKey = "Software\\Citrix\\ICA Client\\CCM";
        public static readonly String[] CitrixReceiverProcesses = {"wfcrun32", "concentr", "redirector", "wfica32", "receiver", "cdviewer", "cpviewer", "ctxcfrui",
                "ssonsvr", "webhelper", "selfserviceplugin", "cleanup", "ConfigurationWizard" };

        public static String GetUserName() {
            String userName = string.Empty;
            try
            {
                String csuserName = WindowsIdentity.GetCurrent().Name;
                userName = csuserName.Split(new char[] { '\\' })[1];
            }
            catch {

            }
            return userName;
        }

        public static String GetDomainName() {
            String domainName = string.Empty;
            try
            {
                String csuserName = WindowsIdentity.GetCurrent().Name;
                domainName = csuserName.Split(new char[] { '\\' })[0];
            }
            catch
            {

            }
            return domainName;
        }

        public static String GetUserWithDomain() {
            String userWithDomain = string.Empty;
            try
            {
                userWithDomain = WindowsIdentity.GetCurrent().Name;
            }
            catch
            {

            }
            return userWithDomain;
        }

        public static String GetSessionId() {
            String sid = string.Empty;
            try
            {
                sid = Process.GetCurrentProcess().SessionId.ToString();
            }
            catch
            {

            }
            return sid;
        }

        public static Boolean isUserAdmin() {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                Boolean userAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                if (userAdmin) {
                    return true;
                }
            }
            catch{}
            return false;
        }

        public static String CheckUAC() {
            RegistryKey uacKey = null;
            String uacReg = "Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System";
            String uacRegStatus = string.Empty;
            try
            {
                uacKey = Registry.LocalMachine.OpenSubKey(uacReg);
                if (uacKey != null)
                {
                    long uacValue = Convert.ToInt64(uacKey.GetValue("EnableLUA").ToString());
                    if (uacValue == 1)
                    {
                        uacRegStatus = "On~" + Registry.LocalMachine.ToString() + "\\" + uacReg;
                    }
                    else
                    {
                        uacRegStatus = "Off";
                    }
                    uacKey.Close();
                }
            }
            catch (Exception)
            {
                if (uacKey != null)
                {
                    uacKey.Close();
                }
            }
            return uacRegStatus;
        }

        public static Boolean CheckCitrixReceiverInstalled() {
            Boolean isFileAvailable = false;
            try
            {
                String programFiles86 = "C:/Program Files (x86)/Citrix/ICA Client";
                String programFilesX64 = "C:/Program Files/Citrix/ICA Client";

                String programFiles86CDViewer = programFiles86 + "/cdviewer.exe";
                String programFilesX64CDViewer = programFilesX64 + "/cdviewer.exe";
                
                if (File.Exists(programFiles86CDViewer) || File.Exists(programFilesX64CDViewer))
                {
                    isFileAvailable = true;
                }
                else
                {
                    isFileAvailable = false;
                }
            }
            catch
            {
            }
            return isFileAvailable;
        }

        public static int GetCitrixReceiverVersion()
        {
            int citrixReceiverVersion = 0;
            try
            {
                String programFiles86 = "C:/Program Files (x86)/Citrix/ICA Client";
                String programFilesX64 = "C:/Program Files/Citrix/ICA Client";

                String programFiles86CDViewer = programFiles86 + "/cdviewer.exe";
                String programFilesX64CDViewer = programFilesX64 + "/cdviewer.exe";
                
                if (File.Exists(programFiles86CDViewer))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(programFiles86CDViewer);
                    citrixReceiverVersion = versionInfo.FileMajorPart; 
                }
                else if (File.Exists(programFilesX64CDViewer))
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(programFilesX64CDViewer);
                    citrixReceiverVersion = versionInfo.FileMajorPart;
                }
            }
            catch
            {
            }
            return citrixReceiverVersion;
        }

        public static Boolean CheckOnlinePluginReceiverInstalled()
        {
            Boolean isFileAvailable = false;
            try
            {
                String programFiles86 = "C:/Program Files (x86)/Citrix/Online Plugin";
                String programFilesX64 = "C:/Program Files/Citrix/Online Plugin";

                String programFiles86CDViewer = programFiles86 + "/cdviewer.exe";
                String programFilesX64CDViewer = programFilesX64 + "/cdviewer.exe";

                if (File.Exists(programFiles86CDViewer) || File.Exists(programFilesX64CDViewer))
                {
                    isFileAvailable = true;
                }
                else
                {
                    isFileAvailable = false;
                }
            }
            catch
            {
            }
            return isFileAvailable;
        }

        public static Boolean isAnyCitrixReceiverProcessesRunning() {
            Boolean isProcessRunning = false;
            try
            {
                for (int i = 0; i < CitrixReceiverProcesses.Length; i++) {
                    Process[] receiverProcessList = null;
                    try
                    {
                        receiverProcessList = Process.GetProcessesByName(CitrixReceiverProcesses[i]);
                    }
                    catch {

                    }
                    if (receiverProcessList != null) {
                        foreach (Process tmpProcessExe in receiverProcessList)
                        {
                            if ((tmpProcessExe != null) && !(tmpProcessExe.HasExited)) {
                                isProcessRunning = true;
                                break;
                            }
                        }
                        Array.ForEach(receiverProcessList, receiverProcess => receiverProcess.Dispose());
                    }
                }
            }
            catch{}
            return isProcessRunning;
        }

        private static Boolean is64BitOS()
        {
            try
            {
                if (Directory.Exists("C:\\Program Files (x86)\\"))
                {
                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }

        public static String CheckRegistryAccess() {
            String regAccessStatus = string.Empty;
            String regKeyWrite = "SOFTWARE\\Microsoft\\Windows";
            RegistryKey writeKey = null;
            try
            {
                writeKey = Registry.LocalMachine.OpenSubKey(regKeyWrite, true);
                if (writeKey != null)
                {
                    regAccessStatus = string.Empty;
                    writeKey.Close();
                }
                else
                {
                    regAccessStatus = "InValid~" + Registry.LocalMachine.ToString() + "\\" + regKeyWrite;
                }
            }
            catch (SecurityException)
            {
                regAccessStatus = "NoPermission";
            }
            catch
            {
                regAccessStatus = "InValid~" + Registry.LocalMachine.ToString() + "\\" + regKeyWrite;
            }
            return regAccessStatus;
        }

        public static String CheckCCMRegistryStatus()
        {
            String ccmRegCheck = CheckCCMRegistryAvailable();
            if (ccmRegCheck != string.Empty) {
                CreateCCMRegistry();
            }
            ccmRegCheck = CheckCCMRegistryAvailable();
            return ccmRegCheck;
        }

        private static Boolean CreateCCMRegistry() {
            try
            {
                String ccmSubKeyName = string.Empty;
                if (is64BitOS())
                {
                    ccmSubKeyName = CCM64BitKey;
                }
                else
                {
                    ccmSubKeyName = CCM32BitKey;
                }

                try {
                    Registry.LocalMachine.DeleteSubKeyTree(ccmSubKeyName);
                }
                catch {
                    
                }

                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(ccmSubKeyName, true);
                if (subKey == null)
                {
                    subKey = Registry.LocalMachine.CreateSubKey(ccmSubKeyName);
                }
                subKey.Close();
                subKey = Registry.LocalMachine.OpenSubKey(ccmSubKeyName, true);

                if (subKey != null) {
                    subKey.SetValue("AllowLiveMonitoring", 1, RegistryValueKind.DWord);
                    subKey.SetValue("AllowSimulationAPI", 1, RegistryValueKind.DWord);
                    subKey.Close();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        private static String CheckCCMRegistryAvailable()
        {
            RegistryKey ccmKey = null;
            String ccmMsg = string.Empty;
            try
            {
                ccmKey = Registry.LocalMachine.OpenSubKey(CCM64BitKey);
                if (ccmKey == null)
                {
                    ccmKey = Registry.LocalMachine.OpenSubKey(CCM32BitKey);
                }
                if (ccmKey != null)
                {
                    ccmMsg = string.Empty;
                    ccmKey.Close();
                }
                else
                {
                    if (is64BitOS())
                    {
                        ccmMsg = Registry.LocalMachine.ToString() + "\\" + CCM64BitKey;
                    }
                    else
                    {
                        ccmMsg = Registry.LocalMachine.ToString() + "\\" + CCM32BitKey;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                if (ccmKey != null)
                {
                    ccmKey.Close();
                }
            }
            return ccmMsg;
        }

        public static String CheckAllowLiveMonitoringRegStatus()
        {
            String allowLiveMonitoringRegStatus = GetCCMRegistryValue("AllowLiveMonitoring");
            if (allowLiveMonitoringRegStatus != string.Empty) {
                CreateCCMRegistry();
            }
            allowLiveMonitoringRegStatus = GetCCMRegistryValue("AllowLiveMonitoring");
            return allowLiveMonitoringRegStatus;
        }

        public static String CheckAllowSimulationAPIRegStatus()
        {
            String allowSimulationAPIRegStatus = GetCCMRegistryValue("AllowSimulationAPI");
            if (allowSimulationAPIRegStatus != string.Empty) {
                CreateCCMRegistry();
            }
            allowSimulationAPIRegStatus = GetCCMRegistryValue("AllowSimulationAPI");
            return allowSimulationAPIRegStatus;
        }

        private static String GetCCMRegistryValue(String subKeyName)
        {
            RegistryKey ccmKey = null;
            String ccmRegCheck = string.Empty;
            try
            {
                ccmKey = Registry.LocalMachine.OpenSubKey(CCM64BitKey);
                if (ccmKey == null)
                {
                    ccmKey = Registry.LocalMachine.OpenSubKey(CCM32BitKey);
                }

                if (ccmKey != null)
                {
                    try
                    {
                        long ccmValue = Convert.ToInt64(ccmKey.GetValue(subKeyName).ToString());
                        if (ccmValue == 1)
                        {
                            ccmRegCheck = string.Empty;
                        }
                        else
                        {
                            ccmRegCheck = "Value Invalid";
                        }
                    }
                    catch (Exception)
                    {
                        ccmRegCheck = "Key Invalid";
                    }
                    ccmKey.Close();
                }
                else
                {
                    ccmRegCheck = "Key Invalid";
                }
            }
            catch (Exception)
            {
                ccmRegCheck = "Key Invalid";
            }
            if (!string.IsNullOrEmpty(ccmRegCheck))
            {
                try
                {
                    if (is64BitOS())
                    {
                        ccmRegCheck = ccmRegCheck + "~" + Registry.LocalMachine.ToString() + "\\" + CCM64BitKey;
                    }
                    else
                    {
                        ccmRegCheck = ccmRegCheck + "~" + Registry.LocalMachine.ToString() + "\\" + CCM32BitKey;
                    }
                }
                catch {

                }
            }
            return ccmRegCheck;
        }

        public static Boolean isChromeBrowserInstalled()
        {
            Boolean chromeBrowser = false;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
                if (key == null)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
                }

                string[] strSubKeyNames = key.GetSubKeyNames();
                key.Close();
                foreach (string browser in strSubKeyNames)
                {
                    if (browser != null && browser.ToLower().Equals("google chrome"))
                    {
                        chromeBrowser = true;
                    }
                }
            }
            catch{}
            if (!chromeBrowser)
            {
                try
                {
                    string chromeFilePath64 = @"C:\Program Files\Google\Chrome\Application\chrome.exe";
                    string chromeFilePath86 = @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe";
                    if (File.Exists(chromeFilePath64) || File.Exists(chromeFilePath86))
                    {
                        chromeBrowser = true;
                    }
                }
                catch {
                }
            }
            return chromeBrowser;
        }

        public static Boolean HasChromeGroupPolicies()
        {
            try
            {
                using (RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Google\Chrome"))
                {
                    if (policyKey != null && (policyKey.ValueCount > 0 || policyKey.SubKeyCount > 0))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        public static int GetChromeVersion()
        {
            Object versionPath = null;
            string chromeVersion = string.Empty;
            int chromeMajorVersion = 0;
            try
            {
                //get chrome version from App Path
                versionPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", "", null);
                if (versionPath != null) {
                    chromeVersion = FileVersionInfo.GetVersionInfo(versionPath.ToString()).FileVersion;
                    chromeMajorVersion = FileVersionInfo.GetVersionInfo(versionPath.ToString()).FileMajorPart;
                }
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(chromeVersion))
            {
                string chromeFilePath64 = @"C:\Program Files\Google\Chrome\Application\chrome.exe";
                string chromeFilePath86 = @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe";
                try
                {
                    if (File.Exists(chromeFilePath64))
                    {
                        chromeVersion = FileVersionInfo.GetVersionInfo(chromeFilePath64).FileVersion;
                        chromeMajorVersion = FileVersionInfo.GetVersionInfo(chromeFilePath64).FileMajorPart;
                    }
                    else if (File.Exists(chromeFilePath86))
                    {
                        chromeVersion = FileVersionInfo.GetVersionInfo(chromeFilePath86).FileVersion;
                        chromeMajorVersion = FileVersionInfo.GetVersionInfo(chromeFilePath86).FileMajorPart;
                    }
                }
                catch
                {
                }
            }
            return chromeMajorVersion;
        }

        public static Boolean CheckURLStatus(String url, out int responseCode)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = 60000;
                request.AllowAutoRedirect = true;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    responseCode = (int)response.StatusCode;
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                responseCode = response != null ? (int)response.StatusCode : 0;
                return false;
            }
            catch (Exception)
            {
                responseCode = 0;
                return false;
            }
        }

        public static List<String> GetDotNetVersions()
        {
            var Result = new List<String>();
            try
            {
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                {
                    if (ndpKey == null)
                    {
                        return Result;
                    }
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                    {
                        if (!String.IsNullOrEmpty(versionKeyName) && versionKeyName.StartsWith("v"))
                        {
                            RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                            if (versionKey != null)
                            {
                                var versionStr = (string)versionKey.GetValue("Version", "");
                                if (String.IsNullOrEmpty(versionStr))
                                {
                                    foreach (string innerVersionKey in versionKey.GetSubKeyNames())
                                    {
                                        RegistryKey innerKey = versionKey.OpenSubKey(innerVersionKey);
                                        if (innerKey != null)
                                        {
                                            versionStr = (string)innerKey.GetValue("Version", "");
                                            Result.Add(versionStr);
                                            innerKey.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    Result.Add(versionStr);
                                }
                                versionKey.Close();
                            }
                        }
                    }
                }
            }
            catch {

            }
            return Result;
        }

        public static void GetDotNetFullVersions()
        {
            try
            {
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
                {
                    if (ndpKey == null)
                    {
                        return;
                    }
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                    {
                        if (!String.IsNullOrEmpty(versionKeyName) && versionKeyName.StartsWith("v"))
                        {
                            RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                            if (versionKey != null)
                            {
                                var versionStr = (string)versionKey.GetValue("Version", "");
                                var SPversionStr = versionKey.GetValue("SP", "").ToString();
                                var InstallKeyStr = versionKey.GetValue("Install", "").ToString();
                                if (InstallKeyStr == "")
                                {
                                    Console.WriteLine(versionKeyName + "  " + versionStr);
                                }
                                else
                                {
                                    if ((SPversionStr != "") && (InstallKeyStr == "1"))
                                    {
                                        Console.WriteLine(versionKeyName + "  " + versionStr + "  SP" + SPversionStr);
                                    }
                                }
                                if (String.IsNullOrEmpty(versionStr))
                                {
                                    foreach (string innerVersionKey in versionKey.GetSubKeyNames())
                                    {
                                        RegistryKey innerKey = versionKey.OpenSubKey(innerVersionKey);
                                        if (innerKey != null)
                                        {
                                            versionStr = (string)innerKey.GetValue("Version", "");
                                            if (versionStr != "")
                                            {
                                                SPversionStr = innerKey.GetValue("SP", "").ToString();   // Service Pack
                                            }
                                            InstallKeyStr = innerKey.GetValue("Install", "").ToString(); // Check Installed key

                                            if (InstallKeyStr == "")
                                            {
                                                Console.WriteLine(versionKeyName + "  " + versionStr);
                                            }
                                            else
                                            {
                                                if ((SPversionStr != "") && (InstallKeyStr == "1"))
                                                {
                                                    Console.WriteLine("  " + innerVersionKey + "  " + versionStr + "  SP" + SPversionStr);
                                                }
                                                else
                                                {
                                                    if (InstallKeyStr == "1")
                                                    {
                                                        Console.WriteLine("  " + innerVersionKey + "  " + versionStr);
                                                    }
                                                }
                                            }

                                            innerKey.Close();
                                        }
                                    }
                                }
                                versionKey.Close();
                            }
                        }
                    }
                }
            }
            catch {

            }
        }

        public static void Get45PlusDotNetFullVersions()
        {
            try
            {
                using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (ndpKey != null && ndpKey.GetValue("Release") != null)
                    {
                        var Result = CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                        if (!string.IsNullOrEmpty(Result))
                        {
                            Console.WriteLine(Result);
                        }
                    }
                }
            }
            catch {

            }
        }

        private static String CheckFor45PlusVersion(int releaseKey)
        {
            if (releaseKey >= 460798)
                return "4.7 or later";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            return string.Empty;
        }

        public static string GetSystemLocale()
        {
            String localeName = string.Empty;
            try
            {
                int lcId = GetSystemDefaultLCID();
                CultureInfo objCultureInfo = new CultureInfo(lcId);
                localeName = objCultureInfo.Name;
            }
            catch
            { }
            return localeName;
        }

        public static string GetSystemLocaleFromReg() {
            String subKey = @"SYSTEM\CurrentControlSet\Control\Nls\Language";
            RegistryKey nlsKey = null;
            String localeName = string.Empty;
            try
            {
                nlsKey = Registry.LocalMachine.OpenSubKey(subKey);
                if (nlsKey != null)
                {
                    if (nlsKey.GetValue("Default") != null)
                    {
                        String lcId = Convert.ToString(nlsKey.GetValue("Default"));
                        int lcidVal = int.Parse(lcId, System.Globalization.NumberStyles.HexNumber);
                        CultureInfo objCultureInfo = new CultureInfo(lcidVal);
                        localeName = objCultureInfo.Name;
                    }
                    nlsKey.Close();
                }
            }
            catch
            {
            }
            return localeName;
        }

        public static String GetLanguagePacks() {
            String subKey = @"Control Panel\International\User Profile";
            RegistryKey userProfileKey = null;
            String languageName = string.Empty;
            try
            {
                userProfileKey = Registry.CurrentUser.OpenSubKey(subKey);
                if (userProfileKey != null)
                {
                    if (userProfileKey.GetValue("Languages") != null)
                    {
                        string[] languagesList = (string[])userProfileKey.GetValue("Languages");
                        languageName = String.Join(" ", languagesList);
                    }
                    userProfileKey.Close();
                }
            }
            catch
            {
            }
            return languageName;
        }
    }
}
