/*
 * Static Windows helpers that share no state and can be called in any order. They check
 * administrator membership, convert between local time and UTC using the current time zone offset,
 * and set the clock through the native SetLocalTime call using the private SystemTime layout. They
 * also find the real type behind a Nullable<T> or inside a list, sum installed RAM through WMI,
 * and check services and TCP listening ports.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace PEMSCommon
{
    public static class ApiHelper
    {
        /// <summary>
        /// Native call that sets the clock from local-time fields; SystemTime is a class, so the
        /// marshaller passes a pointer to its fields, as the native signature expects.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern void SetLocalTime(SystemTime st);

        /// <summary>
        /// 是否管理员权限
        /// </summary>
        /// <returns></returns>
        public static bool IsRunAsAdministrator()
        {
            // Any failure while reading the identity or its groups is reported as false, the same
            // as not elevated.
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // IsInRole checks the token's effective groups, so an administrator account
                // running without elevation under UAC still gets false.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 将本地时间转换为格林威治时间
        /// </summary>
        /// <param name="lacalTime"></param>
        /// <returns></returns>
        public static DateTime LocalTime2GreenwishTime(DateTime lacalTime)
        {
            // Subtracts the offset in effect at the given value, e.g. in a UTC+8 zone 12:00
            // becomes 04:00; the input's Kind is kept, so the result is not marked as UTC.
            TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(lacalTime);
            return lacalTime - ts;
        }

        /// <summary>
        /// 将格林威治时间转换为本地时间
        /// </summary>
        /// <param name="greenwishTime"></param>
        /// <returns></returns>
        public static DateTime GreenwishTime2LocalTime(DateTime greenwishTime)
        {
            // Adds the offset looked up for the given value, e.g. at UTC+8 04:00 becomes 12:00;
            // near a daylight-saving switch that offset can differ from the one in effect at the
            // result.
            TimeSpan ts = TimeZone.CurrentTimeZone.GetUtcOffset(greenwishTime);
            return greenwishTime + ts;
        }

        /// <summary>
        /// 将系统时间设置为指定时间
        /// </summary>
        /// <param name="tm"></param>
        public static void SetSystemTime(DateTime tm)
        {
            // Pass local time: the fields are copied as they are and applied as local time, so a
            // UTC value sets the clock off by the zone offset. wDayOfWeek is left at 0.
            SetLocalTime(new SystemTime
            {
                wYear = (ushort)tm.Year,
                wMonth = (ushort)tm.Month,
                wDay = (ushort)tm.Day,
                Whour = (ushort)tm.Hour,
                wMinute = (ushort)tm.Minute,
                wSecond = (ushort)tm.Second,
                wMilliseconds = (ushort)tm.Millisecond
            });
        }

        /// <summary>
        /// 获取Nullable类型的数据真实类型
        /// </summary>
        /// <param name="type">Nullable数据类型</param>
        /// <returns>真实数据类型</returns>
        public static Type GetGenericType_Nullable(Type type)
        {
            try
            {
                // A null type gives null back rather than an exception.
                if (type == null)
                {
                    return null;
                }
                //如果这个类型不是“泛型类型”，说明目前已经时真实数据类型了
                if (!type.IsGenericType)
                {
                    return type;
                }
                //如果这个类型式“泛型类型”，就判断一下这个类型是不是“Nullable类型”
                if (!type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    return type;
                }
                //是Nullable类型，就获取第一个参数，就可以获得真实数据类型
                return type.GetGenericArguments()[0];
            }
            catch
            {
                // A reflection failure returns the input type unchanged.
                return type;
            }
        }

        /// <summary>
        /// 获取IList类型的数据真实类型
        /// </summary>
        /// <param name="list">IList数据类型</param>
        /// <returns>真实数据类型</returns>
        public static Type GetGenericType_IList(System.Collections.IList list)
        {
            Type type;
            try
            {
                if (list == null)
                {
                    type = null;
                }
                else
                {
                    // The first non-null element's runtime type wins, so a List<object> holding
                    // null then "a" gives string, and mixed contents report only the first
                    // element's type.
                    foreach (var o in list)
                    {
                        if (o != null)
                        {
                            type = o.GetType();
                            return type;
                        }
                    }

                    // Empty or all-null lists fall back to the list type: List<int> gives int
                    // through its generic argument, while a non-generic ArrayList returns
                    // typeof(ArrayList) itself.
                    type = list.GetType();
                    //如果这个类型不是“泛型类型”，说明目前已经时真实数据类型了
                    if (!type.IsGenericType)
                    {
                        return type;
                    }
                    //如果这个类型式“泛型类型”，就是真实数据集类型
                    return type.GetGenericArguments()[0];
                }
            }
            catch (Exception e)
            {
                // A failure while enumerating reports the list's own type.
                type = list.GetType();
            }

            return type;
        }

        /// <summary>
        /// 获取电脑物理内存
        /// </summary>
        /// <returns>获取电脑物理内存（单位M）</returns>
        public static ulong GetPhysicalMemory()
        {
            // Sums the capacity of every memory module that WMI reports.
            using (ManagementClass class_Mem = new ManagementClass("Win32_PhysicalMemory"))
            using (ManagementObjectCollection moreMemery = class_Mem.GetInstances())
            {
                ulong TotalMemory = 0;
                foreach (ManagementObject mo in moreMemery)
                {
                    using (mo)
                    {
                        // Modules without a Capacity value are skipped.
                        if (mo["Capacity"] != null)
                        {
                            // Capacity arrives in bytes as a boxed ulong, and each module is cut
                            // to whole MiB before adding, e.g. two 8 GiB modules give 8192 + 8192
                            // = 16384.
                            ulong MemSingle = ((ulong)mo["Capacity"]) / 1024 / 1024;
                            TotalMemory += MemSingle;
                        }
                    }
                }
                return TotalMemory;
            }
        }

        /// <summary>
        /// 检查windows服务是否启动
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool ServiceStatus(string serviceName)
        {
            // The fixed two-second wait gives a service that was just started time to leave
            // Stopped; an immediate check could still see Stopped and return false.
            System.Threading.Thread.Sleep(2000);
            using (ServiceController myService = new ServiceController(serviceName))
            {
                // Polls once a second while the service is StartPending, with no upper limit;
                // Refresh is needed because Status is otherwise cached.
                while (myService.Status == ServiceControllerStatus.StartPending)
                {
                    System.Threading.Thread.Sleep(1000);
                    myService.Refresh();
                }
                // Any final state other than Running, such as Stopped or Paused, gives false.
                if (myService.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 检查windows服务是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // The name comparison is exact and case-sensitive, unlike ComHelper.ExistsService.
                if (s.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 运行windows服务
        /// </summary>
        /// <param name="serviceName"></param>
        public static void RunningService(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Starts a matching service only when it is Stopped, as Start throws in any other
                // state, and does not wait for it to start.
                if (s.ServiceName == serviceName && s.Status == ServiceControllerStatus.Stopped)
                {
                    s.Start();
                }
            }
        }

        /// <summary>
        /// 端口是否被占用
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool PortInUse(int port)
        {
            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Only TCP listening sockets on any local address are checked, so a port held only by
            // a UDP socket or by an outgoing connection returns false.
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        /// <summary>
        /// Mirrors the native SYSTEMTIME layout of eight 16-bit fields in this exact order, so the
        /// fields must not be reordered or retyped.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SystemTime
        {
            public ushort wYear;
            public ushort wMonth;
            /// <summary>
            /// SetSystemTime never sets this field, so it stays 0.
            /// </summary>
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort Whour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }
    }
}
