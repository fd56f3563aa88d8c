/*
 * Unit tests for ApiHelper's time, type, port and privilege helpers and for DbAttribute's column
 * mapping and decimal checks. None of them needs a database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PEMSCommon.Tests
{
    public class ApiHelperTests
    {
        /// <summary>
        /// Gives DbAttribute something to scan: A maps to column Col_A through Name, B maps under
        /// its own name, and NotMapped has no attribute, so it must not appear.
        /// </summary>
        public class Row
        {
            [Db(Name = "Col_A")] public string A { get; set; }
            [Db] public int B { get; set; }
            public int NotMapped { get; set; }
        }

        [Fact]
        public void TimeConvertsWithTheLocalOffset()
        {
            // The test command runs with TZ=Asia/Shanghai, UTC+8.
            Assert.Equal(new DateTime(2026, 12, 14, 4, 0, 0), ApiHelper.LocalTime2GreenwishTime(new DateTime(2026, 12, 14, 12, 0, 0)));
            // Local 12:00 at UTC+8 is 04:00 UTC, and the reverse call turns 04:00 back into 12:00,
            // so the two helpers undo each other.
            Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0), ApiHelper.GreenwishTime2LocalTime(new DateTime(2026, 12, 14, 4, 0, 0)));
        }

        [Fact]
        public void GenericTypesGiveTheirElementType()
        {
            Assert.Equal(typeof(int), ApiHelper.GetGenericType_Nullable(typeof(int?)));
            Assert.Equal(typeof(List<int>), ApiHelper.GetGenericType_Nullable(typeof(List<int>)));
            Assert.Null(ApiHelper.GetGenericType_Nullable(null));
            Assert.Equal(typeof(string), ApiHelper.GetGenericType_IList(new List<string>()));
            // A non-generic list takes its element type from its first non-null item, so the null
            // is passed over and 5 gives int. An empty ArrayList has no item to look at, so the
            // list's own type comes back.
            Assert.Equal(typeof(int), ApiHelper.GetGenericType_IList(new ArrayList { null, 5, "x" }));
            Assert.Equal(typeof(ArrayList), ApiHelper.GetGenericType_IList(new ArrayList()));
            Assert.Null(ApiHelper.GetGenericType_IList(null));
        }

        [Fact]
        public void PortInUseSeesAListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system pick a free port, and reading the endpoint back gives the
            // port to test.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(ApiHelper.PortInUse(port));
            listener.Stop();
            // After Stop the same port must read as free, so the check reflects live listeners
            // rather than a port that was once used.
            Assert.False(ApiHelper.PortInUse(port));
        }

        [Fact]
        public void AdministratorIsTheRootUser()
        {
            // The check is expected to be true exactly when the current user name is root.
            Assert.Equal(Environment.UserName == "root", ApiHelper.IsRunAsAdministrator());
        }

        [Fact]
        public void DbAttributesMapColumnsAndCheckDecimals()
        {
            var attrs = DbAttribute.GetDbAttributes(typeof(Row));
            // Only the two [Db] properties come back, with A first, which the index-based checks
            // below rely on.
            Assert.Equal(2, attrs.Count);
            Assert.Equal("Col_A", PiDbSQLServer.GetColumnName(attrs[0].Key, attrs[0].Value));
            Assert.Equal("B", PiDbSQLServer.GetColumnName(attrs[1].Key, attrs[1].Value));

            Assert.False(new DbAttribute().IsValidDecimalConfig());
            Assert.True(new DbAttribute { DecimalLen = 38 }.IsValidDecimalConfig());
            Assert.True(new DbAttribute { DecimalLen = 10, DecimalDigits = 10 }.IsValidDecimalConfig());
            Assert.False(new DbAttribute { DecimalLen = 10, DecimalDigits = 11 }.IsValidDecimalConfig());
            // The length 10 with 10 digits passes; 10 with 11 digits, a length of 39 and the
            // default attribute fail, and 38 alone passes.
            Assert.False(new DbAttribute { DecimalLen = 39 }.IsValidDecimalConfig());
        }
    }
}
