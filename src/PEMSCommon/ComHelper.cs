/*
 * Windows setup helpers: they enable the shutdown privilege to reboot, power off or log off, and
 * detect the OS address width, SQL Server, MySQL, IIS and .NET 4.x. They record installed items in
 * the current user's registry and read them back, create and remove shortcuts through the WSH COM
 * library, run cmd.exe or an executable and capture its output, and manage services, folders,
 * files and processes. Shared state lives in the static InstallConfig, whose ProjectSys and
 * ProjectName form both the registry path and the Start Menu folder, so they must be set before
 * the registry and shortcut methods run. Many methods catch failures and report false, null, an
 * empty list or an exception message instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Win32;

namespace PEMSCommon
{
    /// <summary>
    /// 脚本助手类
    /// </summary>
    public class ComHelper
    {
        #region 系统函数
        /// <summary>
        /// Token access rights and the privilege attribute used by DoExitWin: the token is opened
        /// for query and adjustment, and the shutdown privilege is marked enabled.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Flags for ExitWindowsEx, combined with OR; each public action below adds EWX_FORCE.
        /// </summary>
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;
        /// <summary>
        /// Single-entry TOKEN_PRIVILEGES layout of privilege count, 64-bit LUID and attributes;
        /// Pack = 1 keeps the LUID directly after Count with no padding, as the native layout has
        /// it, so changing the field order or packing breaks AdjustTokenPrivileges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern System.IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(System.IntPtr h, int acc, ref System.IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(System.IntPtr htok, bool disall, ref TokPriv1Luid newst,
            int len, System.IntPtr prev, System.IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int DoFlag, int rea);
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool CloseHandle(System.IntPtr handle);
        #endregion

        /// <summary>
        /// The steps must run in this order: open this process's token, look up the LUID of
        /// SeShutdownPrivilege, enable it in the token, then call ExitWindowsEx, which needs that
        /// privilege enabled to reboot or power off. The token handle is closed at the end.
        /// </summary>
        private static void DoExitWin(int DoFlag)
        {
            bool ok;
            TokPriv1Luid luid;
            IntPtr htok = IntPtr.Zero;
            ok = OpenProcessToken(GetCurrentProcess(),
                        TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            // Count = 1 tells AdjustTokenPrivileges that one LUID and attribute pair follows; Luid
            // is filled in by the lookup below.
            luid.Count = 1;
            luid.Luid = 0;
            luid.Attr = SE_PRIVILEGE_ENABLED;
            ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref luid.Luid);
            // The disable-all argument is false, so only the listed privilege changes; passing 0
            // and null for the previous-state buffer skips returning the old state.
            ok = AdjustTokenPrivileges(htok, false, ref luid,
                        0, IntPtr.Zero, IntPtr.Zero);
            // The second argument is the shutdown reason, passed as 0.
            ok = ExitWindowsEx(DoFlag, 0);
            CloseHandle(htok);
        }

        /// <summary>
        /// 重启系统
        /// </summary>
        public static void Reboot()
        {
            // EWX_REBOOT | EWX_FORCE = 0x2 | 0x4 = 0x6; the force flag ends running applications
            // without letting them cancel.
            DoExitWin(EWX_REBOOT | EWX_FORCE);
        }

        /// <summary>
        /// 关机
        /// </summary>
        public static void PowerOff()
        {
            DoExitWin(EWX_POWEROFF | EWX_FORCE);
        }

        /// <summary>
        /// 注销
        /// </summary>
        public static void LogOff()
        {
            // EWX_LOGOFF is 0, so the flags are just EWX_FORCE; logging off ends the calling
            // user's session.
            DoExitWin(EWX_LOGOFF | EWX_FORCE);
        }

        public static int GetOSBit()
        {
            try
            {
                string bit = string.Empty;
                ConnectionOptions conn = new ConnectionOptions();
                // Queries WMI on the local machine for the AddressWidth of Win32_Processor.
                ManagementScope scope = new ManagementScope("\\\\localhost", conn);
                ObjectQuery objectquery = new ObjectQuery("select AddressWidth from Win32_Processor");
                ManagementObjectSearcher query = new ManagementObjectSearcher(scope, objectquery);
                // With several processors, the last one read wins; with none, bit stays empty and
                // int.Parse throws into the catch below.
                foreach (ManagementBaseObject processor in query.Get())
                {
                    bit = processor["AddressWidth"].ToString();
                }
                return int.Parse(bit);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取操作系统位数失败！",ex);
                // A failure returns 32, so callers see a 32-bit system.
                return 32;
            }
        }

        /// <summary>
        /// 检测windows服务SQLSERVER是否存在
        /// </summary>
        /// <returns></returns>
        public static bool IsExistMSSQL()
        {
            try
            {
                bool server = false;
                ServiceController[] services = ServiceController.GetServices();
                for (int i = 0; i < services.Length; i++)
                {
                    // Matches the default instance service name or any named instance such as
                    // MSSQL$SQLEXPRESS, ignoring case through ToUpper; the loop keeps scanning
                    // after a match, which does not change the result.
                    if (services[i].ServiceName.ToUpper() == "MSSQLSERVER" || services[i].ServiceName.ToUpper().Contains("MSSQL$"))
                    {
                        server = true;
                    }
                }
                return server;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取 MSSQLSERVER 服务失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 检测双击符的MYSQL是否存在
        /// </summary>
        /// <returns></returns>
        public static bool IsExistMYSQL()
        {
            try
            {
                bool server = false;
                Process[] aProcesses = Process.GetProcesses();
                string sProcessName = "";
                foreach (Process p in aProcesses)
                {
                    sProcessName = p.ProcessName;
                    // Looks for a running mysqld process rather than a service, so an installed
                    // but stopped MySQL is reported as absent.
                    if (sProcessName.ToLower().Equals("mysqld"))
                    {
                        server = true;
                        break;

                    }
                }
                return server;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取 MYSQL 进程失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 检测windows服务IIS是否存在
        /// </summary>
        /// <returns></returns>
        public static bool IsExistIIS()
        {
            try
            {
                bool server = false;
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController service in services)
                {
                    // W3SVC is the IIS web publishing service, and the name test ignores case.
                    if (service.ServiceName.ToUpper() == "W3SVC")
                    {
                        server = true;
                    }
                }
                return server;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取 IIS 服务失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 检测.NET Framework 4.0是否安装
        /// </summary>
        /// <returns></returns>
        public static bool IsRegeditExit()
        {
            try
            {
                bool isInstall = false;
                string registryKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
                RegistryKey parent = Registry.LocalMachine;
                // A missing key gives false; the Install value goes through Convert.ToBoolean, so
                // a DWORD 1 gives true and 0 gives false.
                RegistryKey key = parent.OpenSubKey(registryKey);
                if (key != null)
                {
                    object obj = key.GetValue("Install");
                    if (obj != null && Convert.ToBoolean(obj))
                    {
                        isInstall = true;
                    }
                }
                return isInstall;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取 .NET Framework 4.0 注册表失败！", ex);
                return false;
            }
        }
        /// <summary>
        /// Reads the Release DWORD under the v4 Full key. 378389 is the lowest value
        /// CheckFor45DotVersion maps to "4.5 or later", so any 4.5 or newer install returns true.
        /// There is no catch, so a Release value that is not a DWORD fails the int cast and throws
        /// to the caller.
        /// </summary>
        public static bool IsRegistry45or451()
        {
            //https://msdn.microsoft.com/en-us/library/hh925568(v=vs.110).aspx
            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    if ((int)ndpKey.GetValue("Release") >= 378389)
                        return true;
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Tests thresholds from highest to lowest, so the first match names the newest version
        /// reached, e.g. 379893 passes the second test and gives "4.5.2 or later", while 378675
        /// falls through to "4.5.1 or later".
        /// </summary>
        private static string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 393295)
            {
                return "4.6 or later";
            }
            if ((releaseKey >= 379893))
            {
                return "4.5.2 or later";
            }
            if ((releaseKey >= 378675))
            {
                return "4.5.1 or later";
            }
            if ((releaseKey >= 378389))
            {
                return "4.5 or later";
            }
            // This line should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }

        /// <summary>
        /// 写入安装配置
        /// </summary>
        /// <returns></returns>
        public static bool SetInstallConfig()
        {
            bool result = false;
            try
            {
                // Creates or opens HKCU\SoftWare\{ProjectSys}\{ProjectName}; GetInstallConfig
                // reads this same path back and DelInstallRegistry removes it.
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(string.Format("SoftWare\\{0}\\{1}", InstallConfig.ProjectSys, InstallConfig.ProjectName));
                regKey.SetValue("SetupFile", InstallConfig.ProjectFile);
                // Only items with IsSetup set are written, each as one string value named after
                // the item.
                foreach (ItemEntity itemEntity in InstallConfig.ItemEntity)
                {
                    if (itemEntity.IsSetup)
                    {
                        List<string> setups = new List<string>();
                        foreach (SetupEntity setup in itemEntity.SetupEntity)
                        {
                            // Each entry is the IType name and the setup name joined by a colon,
                            // and entries are joined by commas, e.g. two setups give
                            // "T1:N1,T2:N2". GetInstallConfig splits on these characters, so names
                            // must not contain a comma, and a colon inside a name cuts it short on
                            // reading.
                            setups.Add(setup.Type + ":" + setup.Name);
                        }
                        regKey.SetValue(itemEntity.Name, string.Join(",", setups.ToArray()));
                    }
                }
                // Close runs only on success; on failure the catch logs the error and the method
                // returns false.
                regKey.Close();
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("注册表写入失败！",ex);
            }
            return result;
        }

        /// <summary>
        /// 是否存在安装注册记录
        /// </summary>
        /// <returns></returns>
        public static bool IsInstallConfig()
        {
            bool result = false;
            RegistryKey parent = Registry.CurrentUser;
            // Returns true when any project subkey exists under ProjectSys, not only ProjectName;
            // there is no catch, so a registry error propagates.
            RegistryKey key = parent.OpenSubKey(string.Format("SoftWare\\{0}", InstallConfig.ProjectSys));
            if (key != null)
            {
                string[] names = key.GetSubKeyNames();
                if (names.Length != 0)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取安装项目信息
        /// </summary>
        /// <returns></returns>
        public static bool GetInstallConfig()
        {
            bool result = false;
            try
            {
                // Reads the values written by SetInstallConfig; a missing key leaves the result
                // false.
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(string.Format("SoftWare\\{0}\\{1}", InstallConfig.ProjectSys, InstallConfig.ProjectName)))
                {
                    if (regKey != null)
                    {
                        string[] names = regKey.GetValueNames();
                        foreach (string name in names)
                        {
                            // SetupFile is the one reserved value name, and every other value
                            // becomes an ItemEntity.
                            if (name == "SetupFile")
                            {
                                InstallConfig.ProjectFile = regKey.GetValue(name).ToString();
                            }
                            else
                            {
                                // Items are appended to InstallConfig.ItemEntity without clearing
                                // it first, so calling this twice duplicates every item; SetupNo
                                // is always 0 on read.
                                ItemEntity itemEntity = new ItemEntity { SetupNo = 0, Name = name };
                                string[] values = regKey.GetValue(name).ToString().Split(',');
                                for (int i = 0; i < values.Length; i++)
                                {
                                    itemEntity.SetupEntity.Add(new SetupEntity
                                                                   {
                                                                       Type = (IType)System.Enum.Parse(typeof(IType), values[i].Split(':')[0], true),
                                                                       Name = (values[i].Split(':')[1])
                                                                   });
                                }
                                InstallConfig.ItemEntity.Add(itemEntity);
                            }
                        }
                        // True even when the key holds no values.
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("卸载项目，获取注册表信息失败！", ex);
            }
            return result;
        }

        /// <summary>
        /// 删除安装注册表
        /// </summary>
        /// <returns></returns>
        public static bool DelInstallRegistry()
        {
            bool result = false;
            try
            {
                // CreateSubKey opens the ProjectSys key and creates it if absent, so this parent
                // key remains after the project entry is removed.
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(string.Format("SoftWare\\{0}", InstallConfig.ProjectSys));
                if (regKey != null)
                {
                    string[] values = regKey.GetSubKeyNames();
                    foreach (string value in values)
                    {
                        // The name match ignores case, and other projects' subkeys under
                        // ProjectSys are left alone; finding no match still returns true.
                        if (string.Compare(value, InstallConfig.ProjectName, true) == 0)
                            regKey.DeleteSubKeyTree(InstallConfig.ProjectName);
                    }
                    regKey.Close();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("卸载项目，删除项目注册表信息失败！", ex);
            }
            return result;
        }

        /// <summary>
        /// 获取注册表中安装相关信息
        /// </summary>
        /// <returns></returns>
        public static string[] GetInstallList()
        {
            try
            {
                RegistryKey parent = Registry.CurrentUser;
                RegistryKey key = parent.OpenSubKey(string.Format("SoftWare\\{0}", InstallConfig.ProjectSys));
                // Returns null both when the ProjectSys key is missing and on error, while an
                // existing key with no projects gives an empty array.
                if (key != null)
                {
                    return key.GetSubKeyNames();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("获取注册表中安装项目失败！", ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// 创建桌面快捷方式
        /// </summary>
        /// <param name="Name">快捷方式名称</param>
        /// <param name="TargetPath">快捷方式定位</param>
        /// <param name="Description">描述</param>
        /// <param name="IconLocation">图标定位</param>
        /// <returns></returns>
        public static bool CreateShortcut(Shortcut sType, string Name, string TargetPath, string Description, string IconLocation)
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                //创建桌面快捷方式
                if (sType == Shortcut.Desktop || sType == Shortcut.All)
                {
                    // The desktop shortcut is saved as Name.lnk on the current user's desktop.
                    IWshRuntimeLibrary.IWshShortcut s1 = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Name + ".lnk"));
                    s1.TargetPath = TargetPath;
                    s1.Description = Description;
                    // An empty IconLocation keeps the target's default icon.
                    if (IconLocation != "")
                        s1.IconLocation = IconLocation;
                    s1.Save();
                }
                //创建开始菜单快捷方式
                if (sType == Shortcut.Menu || sType == Shortcut.All)
                {
                    // Start Menu shortcuts go under Programs\{ProjectSys}\{ProjectName}, which is
                    // created if missing; DelShortcut removes this same folder.
                    string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), InstallConfig.ProjectSys), InstallConfig.ProjectName);
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    IWshRuntimeLibrary.IWshShortcut s2 = shell.CreateShortcut(Path.Combine(path, Name + ".lnk"));
                    s2.TargetPath = TargetPath;
                    s2.Description = Description;
                    if (IconLocation != "")
                        s2.IconLocation = IconLocation;
                    s2.Save();
                }
                // True only when every requested shortcut was saved; if the menu step fails after
                // the desktop one, the desktop shortcut stays and the method returns false.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("创建桌面和开始菜单快捷方式失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 创建桌面快捷方式
        /// </summary>
        /// <param name="Name">快捷方式名称</param>
        /// <param name="TargetPath">快捷方式定位</param>
        /// <param name="Description">描述</param>
        /// <param name="IconLocation">图标定位</param>
        /// <returns></returns>
        public static bool CreateShortcut(Shortcut sType, string Name, string TargetPath, string Description, string IconLocation, string Arguments)
        {
            try
            {
                IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                //创建桌面快捷方式
                if (sType == Shortcut.Desktop || sType == Shortcut.All)
                {
                    IWshRuntimeLibrary.IWshShortcut s1 = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Name + ".lnk"));
                    s1.TargetPath = TargetPath;
                    // Same as the overload without Arguments, except that each shortcut also gets
                    // the given command-line arguments.
                    s1.Arguments = Arguments;
                    s1.Description = Description;
                    if (IconLocation != "")
                        s1.IconLocation = IconLocation;
                    s1.Save();
                }
                //创建开始菜单快捷方式
                if (sType == Shortcut.Menu || sType == Shortcut.All)
                {
                    string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), InstallConfig.ProjectSys), InstallConfig.ProjectName);
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    IWshRuntimeLibrary.IWshShortcut s2 = shell.CreateShortcut(Path.Combine(path, Name + ".lnk"));
                    s2.TargetPath = TargetPath;
                    s2.Arguments = Arguments;
                    s2.Description = Description;
                    if (IconLocation != "")
                        s2.IconLocation = IconLocation;
                    s2.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("创建桌面和开始菜单快捷方式失败！", ex);
                return false;
            }
        }

        /// <summary>
        /// 卸载移除快捷方式
        /// </summary>
        public static void DelShortcut()
        {
            // Removes the per-user Start Menu folder created by CreateShortcut and the same
            // relative folder under the all-users Start Menu; DeleteFolder skips missing folders
            // and swallows errors.
            ComHelper.DeleteFolder(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), InstallConfig.ProjectSys), InstallConfig.ProjectName));
            ComHelper.DeleteFolder(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\Start Menu\\Programs\\", InstallConfig.ProjectSys), InstallConfig.ProjectName));
        }

        /// <summary>
        /// 卸载移除桌面快捷方式
        /// </summary>
        /// <param name="TargetPath"></param>
        public static void DelLNK(string TargetPath)
        {
            // Only top-level .lnk files on the current user's desktop are scanned.
            ArrayList arrayList = ComHelper.GetAllFilesByFolder(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "*.lnk", false);
            var shell = new IWshRuntimeLibrary.WshShell();
            foreach (string itemName in arrayList)
            {
                if (File.Exists(itemName))
                {
                    IWshRuntimeLibrary.IWshShortcut   s =  shell.CreateShortcut(itemName);
                    // Both tests are substring matches: TargetPath "C:\App" also matches a
                    // shortcut to "C:\AppOld\x.exe", and any description containing ProjectName
                    // qualifies. Nothing here catches exceptions, so a failing read or delete
                    // stops the scan and throws to the caller.
                    if (s.TargetPath.Contains(TargetPath) || s.Description.Contains(InstallConfig.ProjectName))
                    {
                        File.Delete(itemName);
                    }
                }
            }
        }

        /// <summary>
        /// 执行DOS命令，返回DOS命令的输出
        /// </summary>
        /// <param name="commandText">DOS命令</param>
        /// <returns>DOS命令执行结果</returns>
        public static string RunCmd(string commandText)
        {
            // cmd.exe receives the command and then "exit" on redirected standard input; without
            // the exit line, cmd would wait for more input and ReadToEnd would never return.
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";           //设定程序名
            p.StartInfo.UseShellExecute = false;        //关闭Shell的使用
            p.StartInfo.RedirectStandardInput = true;   //重定向标准输入
            p.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
            p.StartInfo.RedirectStandardError = true;   //重定向错误输出
            p.StartInfo.CreateNoWindow = true;          //设置不显示窗口
            string result = null;
            try
            {
                p.Start();   //启动程序
                // No ErrorDataReceived handler is attached, so error text is read and dropped, and
                // the result holds standard output only; this call must come after Start.
                p.BeginErrorReadLine();   //读走错误输出，免得写满管道后阻塞
                //向cmd窗口发送输入信息
                p.StandardInput.WriteLine(commandText);
                p.StandardInput.WriteLine("exit");
                //获取cmd窗口的输出信息
                result = p.StandardOutput.ReadToEnd();  //输出信息
                // ReadToEnd returns once cmd exits and closes its output. Besides the command's
                // own output, that text includes cmd's banner, prompts and echoed command lines.
                p.WaitForExit();//等待程序执行完退出进程
                p.Close();
            }
            catch (Exception ex)
            {
                // A failure to start or read returns the exception message as the result, so
                // callers cannot tell it apart from command output.
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 执行DOS命令，返回DOS命令的输出
        /// </summary>
        /// <param name="workingDirectory">启动目录</param>
        /// <param name="commandText">DOS命令</param>
        /// <returns>DOS命令执行结果</returns>
        public static string RunCmd(string workingDirectory, string commandText)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";           //设定程序名
            // Same as the single-argument RunCmd, but relative paths in the command resolve
            // against workingDirectory.
            p.StartInfo.WorkingDirectory = workingDirectory;//执行路径
            p.StartInfo.UseShellExecute = false;        //关闭Shell的使用
            p.StartInfo.RedirectStandardInput = true;   //重定向标准输入
            p.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
            p.StartInfo.RedirectStandardError = true;   //重定向错误输出
            p.StartInfo.CreateNoWindow = true;          //设置不显示窗口
            string result = null;
            try
            {
                p.Start();   //启动程序
                p.BeginErrorReadLine();   //读走错误输出，免得写满管道后阻塞
                //向cmd窗口发送输入信息
                p.StandardInput.WriteLine(commandText);
                p.StandardInput.WriteLine("exit");
                //获取cmd窗口的输出信息
                result = p.StandardOutput.ReadToEnd();  //输出信息
                p.WaitForExit();//等待程序执行完退出进程
                p.Close();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 执行exe和命令
        /// </summary>
        /// <param name="workingDirectoryName"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static string RunCmdToExe(string workingDirectoryName, string arguments)
        {
            Process p = new Process();
            // Runs the given executable directly rather than through cmd, with arguments on its
            // command line.
            p.StartInfo.FileName = workingDirectoryName;//程序名
            p.StartInfo.Arguments = arguments;          //执行命令
            p.StartInfo.UseShellExecute = false;        //关闭Shell的使用
            p.StartInfo.RedirectStandardInput = true;   //重定向标准输入
            p.StartInfo.RedirectStandardOutput = true;  //重定向标准输出
            p.StartInfo.RedirectStandardError = true;   //重定向错误输出
            p.StartInfo.CreateNoWindow = true;          //设置不显示窗口
            string result = null;
            try
            {
                p.Start();   //启动exe
                p.BeginErrorReadLine();   //读走错误输出，免得写满管道后阻塞
                //向cmd窗口发送输入信息
                p.StandardInput.WriteLine(arguments);
                // The arguments and "exit" are also written to the program's standard input; the
                // result still waits for the program to exit and close its output, so a program
                // that never ends blocks this call.
                p.StandardInput.WriteLine("exit");
                //获取cmd窗口的输出信息
                result = p.StandardOutput.ReadToEnd();  //输出信息
                p.WaitForExit();//等待程序执行完退出进程
                p.Close();
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 服务外部安装
        /// </summary>
        /// <param name="fileName"></param>
        public static void ServiceInstall(string fileName)
        {
            // Runs installutil from the 32-bit .NET 4 Framework folder through cmd; the quotes
            // keep paths with spaces intact, and cmd's full output goes to the install log.
            string result = RunCmd(string.Format(@"C:\WINDOWS\Microsoft.NET\Framework\v4.0.30319\installutil ""{0}""", fileName));
            LogHelper.InstallLog("【服务安装】", result);
        }

        /// <summary>
        /// 服务外部卸载
        /// </summary>
        /// <param name="fileName"></param>
        public static void ServiceUnInstall(string fileName)
        {
            // -u runs the installer's uninstall step for the same assembly.
            string result = RunCmd(string.Format(@"C:\WINDOWS\Microsoft.NET\Framework\v4.0.30319\installutil -u ""{0}""", fileName));
            LogHelper.InstallLog("【服务卸载】", result);
        }

        /// <summary>
        /// 服务判断
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool ExistsService(string serviceName)
        {
            foreach (ServiceController s in ServiceController.GetServices())
            {
                // The comparison ignores case, so "myservice" finds MyService.
                if (string.Compare(s.ServiceName, serviceName, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 服务启动
        /// </summary>
        /// <param name="serviceName"></param>
        public static void ServiceStart(string serviceName)
        {
            // Does nothing for an unknown service; otherwise it calls Start for any status other
            // than Running and returns without waiting for the service to start.
            if (ExistsService(serviceName))
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                    }
                }
            }
        }

        /// <summary>
        /// 服务停止
        /// </summary>
        /// <param name="serviceName"></param>
        public static void ServiceStop(string serviceName)
        {
            if (ExistsService(serviceName))
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // Stops only a Running service that accepts stop requests, and does not wait
                    // for it to stop.
                    if (service.CanStop && service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// 检查windows服务是否存在
        /// </summary>
        /// <param name="svcName"></param>
        /// <returns></returns>
        private static bool ServiceIsExisted(string svcName)
        {
            // Exact, case-sensitive name comparison, unlike ExistsService.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                if (s.ServiceName == svcName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 递归删除文件夹目录及文件
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteFolder(string dir)
        {
            // Any failure, such as a locked or read-only file, stops this call silently. A failing
            // subfolder call is caught inside that call, so the parent goes on, then fails at
            // Directory.Delete on its still non-empty folder.
            try
            {
                if (Directory.Exists(dir)) //如果存在这个文件夹删除之 
                {
                    // Files are deleted before their folder, because Directory.Delete without
                    // recursion succeeds only on an empty folder.
                    foreach (string d in Directory.GetFileSystemEntries(dir))
                    {
                        if (File.Exists(d))
                        {
                            File.Delete(d); //直接删除其中的文件  
                        }
                        else
                        {
                            DeleteFolder(d); //递归删除子文件夹
                        }
                    }
                    Directory.Delete(dir); //删除已空文件夹                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 根据文件夹获取指定所有文件及子文件。
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <param name="fileFilter">文件过滤器 比如:所有文件使用 * 或者 ""或者null</param>
        /// <param name="isContainSubFolder">是否包含子文件夹</param>
        /// <returns>所有文件夹字符串</returns>
        public static ArrayList GetAllFilesByFolder(string folderName, string fileFilter, bool isContainSubFolder)
        {
            ArrayList allFileList = new ArrayList();

            // A failure in a subfolder is caught in that subfolder's own call, so only that branch
            // is missing; a failure at the top level returns an empty or partial list.
            try
            {
                //查询当前文件夹中的文件
                string[] currentFolderStr = Directory.GetFiles(folderName, string.IsNullOrEmpty(fileFilter) ? "*" : fileFilter);
                for (int i = 0; i < currentFolderStr.Length; i++)
                {
                    allFileList.Add(currentFolderStr[i]);
                }

                if (isContainSubFolder)
                {
                    //如果包含子文件夹
                    string[] subFolderFiles = Directory.GetDirectories(folderName);
                    foreach (string subFolderFile in subFolderFiles)
                    {
                        ArrayList subFile = ComHelper.GetAllFilesByFolder(subFolderFile, fileFilter, isContainSubFolder);
                        allFileList.AddRange(subFile);
                    }
                }
            }
            catch (Exception ex) { }

            return allFileList;
        }

        /// <summary>
        /// 根据文件夹获取指定所有文件及子文件
        /// </summary>
        /// <param name="folderName">文件夹名称</param>
        /// <param name="isContainSubFolder">是否包含子文件夹</param>
        /// <returns>所有文件夹字符串</returns>
        public static ArrayList GetAllFilesByFolder(string folderName, bool isContainSubFolder)
        {
            // "*" selects every file.
            return GetAllFilesByFolder(folderName, "*", isContainSubFolder);
        }

        /// <summary>
        /// 获取进程文件路径
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static string GetProcessFileName(string processName)
        {
            string urlReuslt = "";
            try
            {
                Process[] aProcesses = Process.GetProcesses();
                string sProcessName = "";
                foreach (Process p in aProcesses)
                {
                    sProcessName = p.ProcessName;
                    // Process names have no extension, so pass "notepad" rather than
                    // "notepad.exe"; if several processes match, the last one's path is kept, in
                    // lower case.
                    if (sProcessName.ToLower().Equals(processName.ToLower()))
                    {
                        urlReuslt = p.MainModule.FileName.ToLower();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reading MainModule can fail for processes this one may not inspect; the error
                // stops the scan, and any path already found is returned.
                LogHelper.WriteLog("获取进程目录失败！",ex);
            }
            return urlReuslt;
        }

        /// <summary>
        /// 结束进程
        /// </summary>
        /// <param name="listName">进程文件路径</param>
        /// <returns></returns>
        public static bool KillProcess(ArrayList listName)
        {
            bool result = false;
            try
            {
                Process[] aProcesses = Process.GetProcesses();
                foreach (Process p in aProcesses)
                {
                    foreach (string itemName in listName)
                    {
                        // Cuts a path down to its file name without extension, e.g.
                        // "C:\App\Tool.exe" becomes "Tool", matching ProcessName; a name without a
                        // dot makes Substring throw, which ends the method with false.
                        string name = itemName.Substring(itemName.LastIndexOf("\\") + 1).Substring(0, itemName.Substring(itemName.LastIndexOf("\\") + 1).LastIndexOf("."));
                        if (string.Compare(p.ProcessName, name, true) == 0)
                        {
                            // Kill does not wait for the process to exit.
                            p.Kill();
                            p.Dispose();
                        }
                    }
                }
                // True means the scan finished, not that any process was found.
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("卸载项目，结束进程失败！", ex);
            }
            return result;
        }

        /// <summary>
        /// 结束进程
        /// </summary>
        /// <param name="name">进程名称</param>
        /// <returns></returns>
        public static bool KillProcess(string name)
        {
            bool result = false;
            try
            {
                Process[] aProcesses = Process.GetProcesses();
                foreach (Process p in aProcesses)
                {
                    // The name is compared without an extension and ignoring case, and every
                    // matching process is killed.
                    if (p.ProcessName.ToLower().Equals(name.ToLower()))
                    {
                        p.Kill();
                        p.Dispose();
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("卸载项目，结束进程失败！", ex);
            }
            return result;
        }

        /// <summary>
        /// 复制文件夹到指定文件夹
        /// </summary>
        /// <param name="fromDirectory">原始文件夹</param>
        /// <param name="toDirectory">复制文件夹</param>
        /// <returns></returns>
        // 通过递归，复制源文件下所有文件到指定文件夹下.
        // 可以用于文件夹备份程序中
        public static bool CopyFiles(string fromDirectory, string toDirectory)
        {
            // The destination is created before the source check, so a missing source still leaves
            // an empty destination folder and returns false.
            Directory.CreateDirectory(toDirectory);
            if (!Directory.Exists(fromDirectory))
                return false;
            string[] directories = Directory.GetDirectories(fromDirectory);
            if (directories.Length > 0)
            {
                foreach (string d in directories)
                {
                    // Child paths are built from the text after the last backslash, e.g.
                    // "D:\src\bin" is copied into toDirectory + "\bin", so paths must use
                    // backslashes; subfolders are copied before the folder's own files.
                    CopyFiles(d, toDirectory + d.Substring(d.LastIndexOf("\\")));
                }
            }
            string[] files = Directory.GetFiles(fromDirectory);
            if (files.Length > 0)
            {
                foreach (string s in files)
                {
                    // Existing files are overwritten; there is no catch, so any copy error throws
                    // to the caller and leaves a partial copy.
                    File.Copy(s, toDirectory + s.Substring(s.LastIndexOf("\\")), true);
                }
            }
            return true;
        }

        /// <summary>
        /// 复制文件到指定文件夹
        /// </summary>
        /// <param name="sourceFileName">原始文件</param>
        /// <param name="destFileName">复制文件</param>
        /// <param name="overwrite">是否覆盖</param>
        /// <returns></returns>
        public static bool CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            // With overwrite false, an existing destination makes Copy fail and the method returns
            // false; any other error also gives false.
            try
            {
                File.Copy(sourceFileName, destFileName, overwrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
