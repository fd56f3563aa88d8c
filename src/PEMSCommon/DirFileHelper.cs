/*
 * Copies a directory tree file by file and recurses into subfolders. MoveDir reuses that copy and
 * then deletes the source tree, so a move also works between drives.
 */
using System.IO;


namespace PEMSCommon
{
    /// <summary>
    /// 文件复制移动等辅助类
    /// </summary>
    public static class DirFileHelper
    {
        /// <summary>
        /// 复制文件夹及文件
        /// </summary>
        ///  <param name="fromDir">原文件路径</param>
        /// <param name="toDir">目标文件路径</param>
        public static void CopyDir(string fromDir, string toDir)
        {
            //如果源文件夹不存在，则直接返回
            if (!Directory.Exists(fromDir))
                return;
            //如果目标文件夹不存在
            if (!Directory.Exists(toDir))
            {
                //则创建目标文件夹
                Directory.CreateDirectory(toDir);
            }
            //绑定文件
            string[] files = Directory.GetFiles(fromDir);
            // File.Copy without overwrite throws when the target file exists; the exception ends
            // the whole copy, and files already copied stay in place.
            foreach (string formFileName in files)
            {
                //取得文件名UpdateXmlFile.xml
                string fileName = Path.GetFileName(formFileName);
                //把文件名合并到目标文件夹下
                string toFileName = Path.Combine(toDir, fileName);
                //不覆盖同名文件
                File.Copy(formFileName, toFileName);
            }
            //绑定文件文件夹
            string[] fromDirs = Directory.GetDirectories(fromDir);
            // Recursion depth follows the depth of the source tree, and each subfolder is created
            // by the recursive call.
            foreach (string fromDirName in fromDirs)
            {
                //获取文件夹名字UpdateXmlFile
               string dirName = Path.GetFileName(fromDirName);
                //合并成目标文件夹下的新文件夹
                string toDirName = Path.Combine(toDir, dirName);
                //递归调用，把当前文件夹下的文件和文件夹拷贝到它下面去
                CopyDir(fromDirName, toDirName);
            }
        }
        /// <summary>
        /// 移动文件夹
        /// </summary>
        /// <param name="fromDir">原文件路径</param>
        /// <param name="toDir">目标文件路径</param>
        public static void MoveDir(string fromDir,string toDir)
        {
            
            // The source is deleted only after CopyDir returns; if the copy throws, the delete is
            // never reached and the source stays intact.
            if (!Directory.Exists(fromDir))
                return;
            //先拷贝
            CopyDir(fromDir,toDir);

            //再删除源文件
            Directory.Delete(fromDir,true);
        }
    }
}
