/*
 * Tests for ComHelper's registry, shortcut and process helpers. Each test takes a unique
 * ProjectSys or file name from a new Guid, so runs never see each other's keys or files. A finally
 * block removes what the test made, even when an assertion fails. The install record is kept under
 * the current user's SoftWare\<ProjectSys> key, and the framework checks read the machine's NDP\v4
 * key.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace PEMSCommon.Tests
{
    public class ComHelperTests
    {
        [Fact]
        public void InstallRecordIsWrittenReadListedAndDeleted()
        {
            InstallConfig.ProjectSys = "PemsTest" + Guid.NewGuid().ToString("N");
            InstallConfig.ProjectName = "TProj";
            InstallConfig.ProjectFile = "/opt/pems/setup.xml";
            // InstallConfig is static and shared by all tests, so the item list is cleared before
            // this test builds its own.
            InstallConfig.ItemEntity.Clear();
            var item = new ItemEntity { Name = "Web", IsSetup = true };
            item.SetupEntity.Add(new SetupEntity { Type = IType.Web, Name = "Site" });
            item.SetupEntity.Add(new SetupEntity { Type = IType.Service, Name = "Svc" });
            InstallConfig.ItemEntity.Add(item);
            // IsSetup is left false on this item, and the record read back below does not contain
            // it.
            InstallConfig.ItemEntity.Add(new ItemEntity { Name = "Skipped" });
            try
            {
                // Before SetInstallConfig nothing is stored, so the record reads as absent and the
                // list call gives null rather than an empty array.
                Assert.False(ComHelper.IsInstallConfig());
                Assert.Null(ComHelper.GetInstallList());
                Assert.True(ComHelper.SetInstallConfig());
                Assert.True(ComHelper.IsInstallConfig());
                // The listed entry is the ProjectName in lower case.
                Assert.Equal(new[] { "tproj" }, ComHelper.GetInstallList());

                InstallConfig.ItemEntity.Clear();
                // Clearing the in-memory values first proves that GetInstallConfig fills
                // ProjectFile and the items from the registry.
                InstallConfig.ProjectFile = null;
                Assert.True(ComHelper.GetInstallConfig());
                Assert.Equal("/opt/pems/setup.xml", InstallConfig.ProjectFile);
                var back = Assert.Single(InstallConfig.ItemEntity);
                Assert.Equal("Web", back.Name);
                // The second SetupEntity comes back as Service and Svc, so both the order and the
                // IType name survive the round trip.
                Assert.Equal(IType.Service, back.SetupEntity[1].Type);
                Assert.Equal("Svc", back.SetupEntity[1].Name);

                Assert.True(ComHelper.DelInstallRegistry());
                Assert.False(ComHelper.IsInstallConfig());
                // After DelInstallRegistry the list is empty rather than null, unlike the state
                // before any record existed.
                Assert.Empty(ComHelper.GetInstallList());
            }
            finally
            {
                // Passing false keeps cleanup from throwing when the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree("SoftWare\\" + InstallConfig.ProjectSys, false);
            }
        }

        [Fact]
        public void FrameworkChecksReadTheMachineRegistry()
        {
            const string ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4";
            // Starts with no NDP\v4 key, so both checks see the not-installed case first.
            Registry.LocalMachine.DeleteSubKeyTree(ndp, false);
            Assert.False(ComHelper.IsRegeditExit());
            Assert.False(ComHelper.IsRegistry45or451());
            try
            {
                using (var client = Registry.LocalMachine.CreateSubKey(ndp + @"\Client"))
                    client.SetValue("Install", 1);
                using (var full = Registry.LocalMachine.CreateSubKey(ndp + @"\Full"))
                {
                    // A Release value of 378388 must fail and 378389 must pass, which pins the
                    // lowest accepted value.
                    full.SetValue("Release", 378388);
                    Assert.False(ComHelper.IsRegistry45or451());
                    full.SetValue("Release", 378389);
                }
                // With both subkeys in place, the existence check and the version check now pass.
                Assert.True(ComHelper.IsRegeditExit());
                Assert.True(ComHelper.IsRegistry45or451());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ndp, false);
            }
        }

        [Fact]
        public void ShortcutsAreCreatedOnDesktopAndMenuThenRemoved()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // CreateShortcut writes into this folder, so the test makes sure it exists first.
            Directory.CreateDirectory(desktop);
            InstallConfig.ProjectSys = "PemsTest" + Guid.NewGuid().ToString("N");
            InstallConfig.ProjectName = "TProj";
            string name = "pems-" + Guid.NewGuid().ToString("N");
            string lnk = Path.Combine(desktop, name + ".lnk");
            // With Shortcut.All a menu copy is also written under Programs\ProjectSys\ProjectName.
            string menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), InstallConfig.ProjectSys, InstallConfig.ProjectName);
            try
            {
                Assert.True(ComHelper.CreateShortcut(Shortcut.All, name, "/opt/pems/app.exe", "PEMS app", "", "-start"));
                // Reading the .lnk back through WshShell checks the saved target and arguments.
                var s = new IWshRuntimeLibrary.WshShell().CreateShortcut(lnk);
                Assert.Equal("/opt/pems/app.exe", s.TargetPath);
                Assert.Equal("-start", s.Arguments);
                Assert.True(File.Exists(Path.Combine(menu, name + ".lnk")));
                Assert.True(ComHelper.CreateShortcut(Shortcut.Desktop, name + "2", "/opt/other/b.exe", "other", "b.ico"));

                // DelLNK removes the desktop shortcut whose target lies in this folder; the second
                // shortcut points under /opt/other and stays.
                ComHelper.DelLNK("/opt/pems/");
                Assert.False(File.Exists(lnk));
                Assert.True(File.Exists(Path.Combine(desktop, name + "2.lnk")));
                // DelShortcut removes the project's menu folder.
                ComHelper.DelShortcut();
                Assert.False(Directory.Exists(menu));
            }
            finally
            {
                File.Delete(lnk);
                File.Delete(Path.Combine(desktop, name + "2.lnk"));
                // Deleting the ProjectSys folder under Programs also takes the ProjectName folder
                // inside it.
                ComHelper.DeleteFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), InstallConfig.ProjectSys));
            }
        }

        [Fact]
        public void ProcessesAreFoundAndEndedByNameAndByPath()
        {
            using (var dir = new TestDir())
            {
                string exe = dir.File("pemssleep");
                // A renamed copy of sleep gives a process with a unique name that lives long
                // enough to be found and ended.
                File.Copy("/bin/sleep", exe);
                // The copy needs the execute bit, and waiting for chmod to finish ensures the bit
                // is set before the copy is started.
                Process.Start("chmod", "+x " + exe).WaitForExit();
                Process first = Process.Start(exe, "60"), second = Process.Start(exe, "60");

                // The lookup ignores case in the name, and the path comes back in lower case.
                Assert.Equal(exe.ToLower(), ComHelper.GetProcessFileName("PemsSleep"));
                // One call by name ends both running copies.
                Assert.True(ComHelper.KillProcess("PEMSSLEEP"));
                Assert.True(first.WaitForExit(5000) && second.WaitForExit(5000));

                Process third = Process.Start(exe, "60");
                // The list form matches on the file name inside a full path, since this Windows
                // folder does not exist here.
                Assert.True(ComHelper.KillProcess(new ArrayList { @"C:\Program Files\PEMS\pemssleep.exe" }));
                Assert.True(third.WaitForExit(5000));
                // When no process matches, the lookup gives an empty string, and an entry without
                // an extension makes KillProcess return false.
                Assert.Equal("", ComHelper.GetProcessFileName("pemssleep"));
                Assert.False(ComHelper.KillProcess(new ArrayList { "noextension" }));
            }
        }
    }
}
