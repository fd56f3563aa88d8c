/*
 * Command-line example that needs exactly four arguments. It loads the items file and the settings
 * file into the static InstallConfig through XmlHelper, prints each install item with its setup
 * contents and each database purpose with its connection target, then unzips the package into the
 * target folder. It exits with 2 for wrong usage, 1 when either file cannot be read, and 0 after
 * unzipping.
 */
using System;
using PEMSCommon;

namespace PEMSCommon.Example
{
    /// <summary>
    /// Reads an items file and a CommonSettings file, prints what an installer would install and
    /// where its databases are, then unzips a package into a folder.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: PEMSCommon.Example.exe ITEMS.xml COMMONSETTINGS.xml PACKAGE.zip TARGET-FOLDER");
                return 2;
            }
            // Both loaders report failure by returning false, and the || skips reading the
            // settings file when the items file already failed.
            if (!XmlHelper.GetItemEntityByType(args[0]) || !XmlHelper.GetCommonConfig(args[1]))
            {
                Console.WriteLine("Could not read the items or the settings file; see the Log folder.");
                return 1;
            }

            foreach (ItemEntity item in InstallConfig.ItemEntity)
            {
                Console.WriteLine("{0}. {1} ({2}){3}", item.SetupNo, item.DetailName, item.DetailText, item.Must ? " [required]" : "");
                foreach (SetupEntity setup in item.SetupEntity)
                    Console.WriteLine("     {0} {1} {2}", setup.Type, setup.Name, setup.EntityVersion);
            }
            foreach (DBNameType nameType in Enum.GetValues(typeof(DBNameType)))
            {
                DBEntity db = InstallConfig.GetDB(nameType);
                Console.WriteLine("{0,-15} {1,-9} {2}:{3}/{4}", nameType, db.DB_Type, db.DB_DataSource, db.DB_PORT, db.DB_Name);
            }

            ZipHelper.UnzipDir(args[2], args[3]);
            Console.WriteLine("Unzipped {0} into {1}", args[2], args[3]);
            return 0;
        }
    }
}
