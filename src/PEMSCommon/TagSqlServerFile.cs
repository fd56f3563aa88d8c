/*
 * Holds a subdirectory name and a numeric file flag, both marked Db; the constructor stores true
 * as 1 and false as 0, UI_IsFile is true only for 1 and UI_IsDir only for 0, so any other value
 * makes both false.
 */
using System.Xml.Serialization;

namespace PEMSCommon
{
    public class TagSqlServerFile
    {
        [Db]
        public string subdirectory { get; set; }

        [Db]
        public int file { get; set; }

        public bool UI_IsFile
        {
            get
            {
                return (file == 1);
            }
        }

        public bool UI_IsDir
        {
            get
            {
                return (file == 0);
            }
        }

        public TagSqlServerFile()
        {

        }

        public TagSqlServerFile(string subdirectory, bool isFile)
        {
            this.subdirectory = subdirectory;
            this.file = isFile ? 1 : 0;
        }
    }
}
