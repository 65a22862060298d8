using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace zenroTia.LogonSimulator.Checks
{
    class ChromeUpgradeHelper
    {
        public static void StopChromeUpdateService()
        {
            StopService("gupdate", 2000);
            StopService("gupdatem", 2000);
        }

        private static void StopService(string serviceName, int timeoutMilliseconds)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service != null && service.Status == ServiceControllerStatus.Running)
                    {
                        TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                }
            }
            catch
            {
            }
        }

        public static void KillProcess(string processName)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName(processName))
                {
                    try
                    {
                        if (p != null && !p.HasExited)
                        {
                            p.Kill();
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        public static void RenameUpdateExe(Boolean isBlocked)
        {
            try
            {
                KillProcess("GoogleUpdate");             
               
                string fileName = @"C:\Program Files\Google\Update\GoogleUpdate.exe";
                string blockedFileName = @"C:\Program Files\Google\Update\GoogleUpdate_Blocked.exe";

                string fileName32 = @"C:\Program Files (x86)\Google\Update\GoogleUpdate.exe";
                string blockedFileName32 = @"C:\Program Files (x86)\Google\Update\GoogleUpdate_Blocked.exe";

                if (isBlocked)
                {
                    RenameFile(fileName, blockedFileName);
                    RenameFile(fileName32, blockedFileName32);
                }
                else
                {
                    RenameFile(blockedFileName, fileName);
                    RenameFile(blockedFileName32, fileName32);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static void RenameFile(String sourceName, String desName)
        {
            try
            {
                if (File.Exists(sourceName))
                {
                    File.Move(sourceName, desName);
                    if (Directory.Exists(desName))
                    {
                        Directory.Delete(sourceName);
                    }
                }
            }
            catch{}
        }

        public static Boolean DisablePolicyRegistry()
        {          
            try
            {
                String GoogleReg = @"SOFTWARE\Policies\Google\Update\";
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(GoogleReg);
                }
                catch { }

                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(GoogleReg, true);
                if (subKey == null)
                {
                    subKey = Registry.LocalMachine.CreateSubKey(GoogleReg);
                }
                subKey.Close();

                subKey = Registry.LocalMachine.OpenSubKey(GoogleReg, true);
                if (subKey != null)
                {
                    subKey.SetValue("AutoUpdateCheckPeriodMinutes", 0, RegistryValueKind.DWord);
                    subKey.SetValue("DisableAutoUpdateChecksCheckboxValue", 1, RegistryValueKind.DWord);
                    subKey.SetValue("UpdateDefault", 0, RegistryValueKind.DWord);
                    subKey.Close();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static void EnablePolicyRegistry()
        {
            try
            {
                String GoogleReg = @"SOFTWARE\Policies\Google\Update\";
                Registry.LocalMachine.DeleteSubKeyTree(GoogleReg);
            }
            catch
            {
            }
        }
    }
}
