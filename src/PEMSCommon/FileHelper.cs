/*
 * Static file-system helpers: ACL grants on files and folders, Path wrappers that log and return
 * "" instead of throwing, create, copy, move and delete with true/false results, and the name and
 * path checks DirHelper relies on. The shorter SetFolderACL overloads fill in defaults and pass
 * everything to the seven-argument form.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.AccessControl;

namespace PEMSCommon
{
    public class FileHelper
    {

        #region 文件操作
        /// <summary>
        /// 设置当前文件的访问权限
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="username">windows账户名称（例如local\administrator）</param>
        public static void SetAccount(string filePath, string username)
        {
            //文件信息
            FileInfo file = new FileInfo(filePath);
            //获得安全信息
            FileSecurity fs = file.GetAccessControl();
            //修改权限规则
            fs.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.FullControl,
            AccessControlType.Allow));
            //重新应用安全信息
            file.SetAccessControl(fs);
        }
        /// <summary>
        /// 文件夹权限设置：本机Users组（已登录的账户）可修改文件夹及其内容，但不能改权限和所有者
        /// </summary>
        /// <param name="FolderPath">文件夹位置</param>
        /// <returns>设置成功，返回True</returns>
        public static bool SetFolderACL(string FolderPath)
        {
            // ContainerInherit plus ObjectInherit with no propagation limits makes the rule apply
            // to the folder, its subfolders and its files; the local Users group gets Modify.
            InheritanceFlags Inherits = InheritanceFlags.ContainerInherit |
                                        InheritanceFlags.ObjectInherit;

            return SetFolderACL(FolderPath, "Users",
                                FileSystemRights.Modify,
                                AccessControlType.Allow, Inherits,
                                PropagationFlags.None,
                                AccessControlModification.Add);
        }
        /// <summary>
        /// 文件夹权限设置
        /// </summary>
        /// <param name="FolderPath">文件夹位置</param>
        /// <param name="UserName">用户名</param>
        /// <returns>设置成功，返回True</returns>
        public static bool SetFolderACL(string FolderPath, string UserName)
        {
            // Same inheritance, but the named account gets FullControl.
            InheritanceFlags Inherits = InheritanceFlags.ContainerInherit |
                                        InheritanceFlags.ObjectInherit;

            return SetFolderACL(FolderPath, UserName,
                                FileSystemRights.FullControl,
                                AccessControlType.Allow, Inherits,
                                PropagationFlags.None,
                                AccessControlModification.Add);
        }
        /// <summary>
        /// 文件夹权限设置
        /// </summary>
        /// <param name="FolderPath">文件夹位置</param>
        /// <param name="UserName">用户名</param>
        /// <param name="Rights">权限类型</param>
        /// <param name="AllowOrDeny">允许访问，还是禁止访问</param>
        /// <returns>设置成功，返回True</returns>
        public static bool SetFolderACL(string FolderPath, string UserName,
                                        FileSystemRights Rights,
                                        AccessControlType AllowOrDeny)
        {
            // Caller-chosen rights and allow or deny, with the same inheritance defaults.
            InheritanceFlags Inherits = InheritanceFlags.ContainerInherit |
                                        InheritanceFlags.ObjectInherit;

            return SetFolderACL(FolderPath, UserName, Rights,
                                AllowOrDeny, Inherits,
                                PropagationFlags.None,
                                AccessControlModification.Add);
        }
        /// <summary>
        /// 文件夹权限设置
        /// </summary>
        /// <param name="FolderPath">文件夹位置</param>
        /// <param name="UserName">用户名</param>
        /// <param name="Rights">权限类型</param>
        /// <param name="AllowOrDeny">允许访问，还是禁止访问</param>
        /// <param name="Inherits">继承标志</param>
        /// <param name="PropagateToChildren">指定是否将继承的访问控制传播到直接子代和间接子代，还是只传播到直系子代</param>
        /// <param name="AddResetOrRemove">添加、删除、重置用户权限</param>
        /// <returns></returns>
        public static bool SetFolderACL(string FolderPath, string UserName,
                                        FileSystemRights Rights,
                                        AccessControlType AllowOrDeny,
                                        InheritanceFlags Inherits,
                                        PropagationFlags PropagateToChildren,
                                        AccessControlModification AddResetOrRemove)
        {
            try
            {
                DirectoryInfo DInfo = new DirectoryInfo(FolderPath);
                // The folder's full security descriptor is read, changed in memory, and written
                // back with SetAccessControl.
                DirectorySecurity DSecurity = DInfo.GetAccessControl(AccessControlSections.All);

                FileSystemAccessRule FSARule = new FileSystemAccessRule(UserName, Rights, Inherits, PropagateToChildren, AllowOrDeny);

                bool isModified;
                // isModified is what the method returns, yet SetAccessControl still runs when it
                // is false. Any exception, such as missing rights or a missing folder, gives false
                // without logging.
                DSecurity.ModifyAccessRule(AddResetOrRemove, FSARule, out isModified);

                DInfo.SetAccessControl(DSecurity);

                return isModified;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// 获取文件的文件夹部分
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns>绝对路径的文件夹名</returns>
        public static string GetDirectoryName(string path)
        {
            try
            {
                // Invalid path characters are logged and give ""; null input returns null, because
                // Path.GetDirectoryName does not throw for it.
                return Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetDirectoryName", ex);
                return "";
            }
        }

        /// <summary>
        /// 获取扩展名
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns>绝对路径的扩展名</returns>
        public static string GetExtension(string path)
        {
            try
            {
                // A path with no extension also gives "", so an empty result does not by itself
                // mean an error.
                return Path.GetExtension(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetExtension", ex);
                return "";
            }
        }

        /// <summary>
        /// 获取文件名含扩展名的完整名
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns>绝对路径的文件名含扩展名的完整名</returns>
        public static string GetFileName(string path)
        {
            try
            {
                // A path ending in a separator yields "", since there is no file name after it.
                return Path.GetFileName(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetFileName", ex);
                return "";
            }
        }


        /// <summary>
        /// 获取不含点的文件名
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns>绝对路径的文件名不含扩展名</returns>
        public static string GetFileNameWithoutExtension(string path)
        {
            try
            {
                // Only the last extension is removed: a.tar.gz gives a.tar.
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetFileNameWithoutExtension", ex);
                return "";
            }
        }


        /// <summary>
        /// 获取一个路径的绝对路径，如果该路径不是绝对路径，则以当前目录补全
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFullPath(string path)
        {
            try
            {
                // Relative paths are resolved against the process's current directory at the time
                // of the call.
                return Path.GetFullPath(path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetFullPath", ex);
                return "";
            }
        }

        /// <summary>
        /// 判断文件夹是否存在,不存在则创建
        /// </summary>
        /// <param name="path">文件夹路径</param>
        public static bool CreateDirectory(string path)
        {
            // An existing folder returns true without being touched; otherwise missing parent
            // folders are created too, and a failure is logged and gives false.
            if (Directory.Exists(path))
                return true;

            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("CreateDirectory", ex);
                return false;
            }
        }

        /// <summary>
        /// 复制一个文件到指定目录并可选择改名
        /// </summary>
        /// <param name="sourceFileName">原文件绝对路径</param>
        /// <param name="destFileName">目标文件的绝对路径</param>
        /// <param name="overwrite">是否覆盖已存在的目标文件</param>
        public static bool CopyFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            try
            {
                // With the default overwrite of false, an existing target file makes the copy fail
                // and return false.
                File.Copy(sourceFileName, destFileName, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("CopyFile", ex);
                return false;
            }
        }
        /// <summary>
        /// 移动源文件
        /// </summary>
        /// <param name="sourceFileName">原文件绝对路径</param>
        /// <param name="destFileName">目标文件的绝对路径</param>
        public static bool MoveFile(string sourceFileName, string destFileName)
        {
            try
            {
                // File.Move fails when the destination exists, so the result is false and the
                // source stays where it was.
                File.Move(sourceFileName, destFileName);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("MoveFile", ex);
                return false;
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="strFileName">文件名</param>
        /// <returns>成功：true、失败：false</returns>
        public static bool DeleteFile(string strFileName)
        {
            // Null or empty names return false before the call. File.Delete does not throw for a
            // missing file, so a file that does not exist still gives true.
            if (string.IsNullOrEmpty(strFileName))
                return false;

            try
            {
                File.Delete(strFileName);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("DeleteFile", ex);
                return false;
            }
        }


        public static bool IsFileNameValid(string fileName)
        {
            // Adds a rule against leading or trailing spaces to the platform's invalid-character
            // check; on Windows a:b fails because the colon is not allowed in a file name.
            if (string.IsNullOrEmpty(fileName) || fileName.StartsWith(" ") || fileName.EndsWith(" "))
                return false;

            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        public static bool IsPathNameValid(string pathName)
        {
            if (string.IsNullOrEmpty(pathName) || pathName.StartsWith(" ") || pathName.EndsWith(" "))
                return false;

            // The invalid path character set is smaller than the file name set and does not
            // contain separators or the colon, so C:\a passes here but fails IsFileNameValid.
            return pathName.IndexOfAny(Path.GetInvalidPathChars()) == -1;
        }





        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="path">文件绝对路径</param>
        /// <returns>存在：true、不存在：false</returns>
        public static bool Exists(string path)
        {
            // Never throws: null, an invalid path or a directory all give false.
            return File.Exists(path);
        }

        /// <summary>
        /// 修改扩展名
        /// </summary>
        /// <param name="path"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string ChangeExtension(string path, string extension)
        {
            // Null or empty input returns "" rather than null. A null extension removes the
            // current one, and a.txt with bak gives a.bak.
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            try
            {
                return Path.ChangeExtension(path, extension);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ChangeExtension", ex);
                return "";
            }
        }



        #endregion
    }
}
