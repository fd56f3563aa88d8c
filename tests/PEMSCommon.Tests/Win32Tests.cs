/*
 * Runs ApiHelper and ComHelper calls with PEMS_WIN32_LOG pointed at a per-test file, then compares
 * the logged lines, in order, with the calls the code is expected to make.
 */
using System;
using System.IO;
using Xunit;

namespace PEMSCommon.Tests
{
    /// <summary>
    /// Through the Win32 stand-in in stubs/win32, which records each call in PEMS_WIN32_LOG.
    /// </summary>
    public class Win32Tests
    {
        private static string[] Calls(Action job)
        {
            using (var dir = new TestDir())
            {
                // File without text only builds the path, so the log exists only once the job
                // writes to it.
                string log = dir.File("win32.log");
                Environment.SetEnvironmentVariable("PEMS_WIN32_LOG", log);
                job();
                // Read before the using block ends, because disposing TestDir deletes the folder
                // that holds the log.
                return File.ReadAllLines(log);
            }
        }

        [Fact]
        public void SetSystemTimeSendsTheLocalTimeFields()
        {
            // SYSTEMTIME field order: year, month, day of week, day, hour, minute, second,
            // millisecond; the day-of-week slot is expected to stay 0.
            Assert.Equal(new[] { "SetLocalTime 2026 12 0 14 10 20 30 400" }, Calls(() => ApiHelper.SetSystemTime(new DateTime(2026, 12, 14, 10, 20, 30, 400))));
        }

        [Theory]
        [InlineData("Reboot", 6)]
        [InlineData("PowerOff", 12)]
        [InlineData("LogOff", 4)]
        public void ExitEnablesTheShutdownPrivilegeFirst(string job, int flags)
        {
            // GetMethod finds the public parameterless static method by name, and Invoke(null,
            // null) calls it with no instance and no arguments.
            var calls = Calls(() => typeof(ComHelper).GetMethod(job).Invoke(null, null));
            Assert.Equal(new[]
            {
                "GetCurrentProcess",
                "OpenProcessToken 40",
                "LookupPrivilegeValue SeShutdownPrivilege",
                "AdjustTokenPrivileges 1 19 2",
                "ExitWindowsEx " + flags,
                "CloseHandle 1",
            }, calls);
        }
    }
}
