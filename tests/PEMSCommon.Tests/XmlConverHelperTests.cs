/*
 * Checks that XmlConverHelper round-trips objects without xmlns, reads DataContract XML from a
 * file, and turns control characters into spaces.
 */
using System.Runtime.Serialization;
using Xunit;

namespace PEMSCommon.Tests
{
    public class XmlConverHelperTests
    {
        /// <summary>
        /// An empty Namespace lets the bare &lt;Pair&gt; element in the test file match without any
        /// xmlns.
        /// </summary>
        [DataContract(Name = "Pair", Namespace = "")]
        public class Pair
        {
            [DataMember] public string Key { get; set; }
            [DataMember] public int Value { get; set; }
        }

        [Fact]
        public void SerializeThenDeserializeGivesTheSameObject()
        {
            string xml = XmlConverHelper.Serialize(new DatabaseConfig { DatabaseType = DbType.MySql, Server = "db", Port = "3306" });
            Assert.DoesNotContain("xmlns", xml);
            var back = XmlConverHelper.XMLDeserialize<DatabaseConfig>(xml.Replace("db", "d\u0001b"));
            Assert.Equal(DbType.MySql, back.DatabaseType);
            Assert.Equal("d b", back.Server);
        }

        [Fact]
        public void ControlCharactersBecomeSpacesButTabsAndLineBreaksStay()
        {
            Assert.Equal("a b c\t\r\n", XmlConverHelper.ReplaceLowOrderASCIICharacters("a\u0000b\u001Fc\t\r\n"));
        }

        [Fact]
        public void DataContractFileIsReadBack()
        {
            using (var dir = new TestDir())
            {
                string file = dir.File("pair.xml", "<Pair>\n<Key>k</Key>\n<Value>7</Value>\n</Pair>");
                var pair = XmlConverHelper.DeserializeByFile<Pair>(file);
                Assert.Equal("k", pair.Key);
                Assert.Equal(7, pair.Value);
                // Empty input yields null rather than an exception.
                Assert.Null(XmlConverHelper.Deserialize<Pair>(""));
            }
        }
    }
}
