/*
 * Splits a path string into trimmed segments, keeping an optional drive segment such as C: first.
 * From that list it rebuilds the full directory, parent, root and last name. Invalid input leaves
 * the list empty: IsValidDir then reports false and every string property returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PEMSCommon
{
    public class DirHelper
    {
        /// <summary>
        /// 路径正规化
        /// </summary>
        public string[] DirArray
        {
            // ToArray returns a new array, so callers cannot alter the internal list through it.
            get { return _listDir.ToArray(); }
        }
        /// <summary>
        /// 路径是否有效
        /// </summary>
        public bool IsValidDir
        {
            get { return _listDir.Count > 0; }
        }

        /// <summary>
        /// 是否以根目录开始
        /// </summary>
        public bool IsPathRooted
        {
            // A drive segment is exactly two characters ending in a colon, e.g. C:; the
            // constructor has already checked that the first character is a letter.
            get { return _listDir.Count > 0 && _listDir[0].Length == 2 && _listDir[0][1] == ':'; }
        }
        /// <summary>
        /// 根目录
        /// </summary>
        public string DirRoot
        {
            get
            {
                if (!IsPathRooted)
                    return "";
                return _listDir.First();
            }
        }

        /// <summary>
        /// 目录名
        /// </summary>
        public string DirName
        {
            get
            {
                if (_listDir.Count == 0)
                    return "";
                return _listDir.Last();
            }
        }
        /// <summary>
        /// 完整目录
        /// </summary>
        public string Dir
        {
            // Every segment is followed by a backslash: [C:, a, b] gives C:\a\b\, and an empty
            // list gives "".
            get
            {
                StringBuilder sbDir = new StringBuilder();
                foreach (string curDir in _listDir)
                {
                    sbDir.Append(curDir);
                    sbDir.Append("\\");
                }
                return sbDir.ToString();
            }
        }

        /// <summary>
        /// 父级目录
        /// </summary>
        public string DirParent
        {
            // Same as Dir without the last segment: [C:, a, b] gives C:\a\, and a single segment
            // gives "".
            get
            {
                StringBuilder sbDir = new StringBuilder();
                for (int i = 0; i < _listDir.Count - 1; i++)
                {
                    sbDir.Append(_listDir[i]);
                    sbDir.Append("\\");
                }
                return sbDir.ToString();
            }
        }

        /// <summary>
        /// Filled only by the constructor; it is empty whenever the path was rejected.
        /// </summary>
        private List<string> _listDir = new List<string>();

        /// <summary>
        /// DirHelper 构造函数
        /// </summary>
        /// <param name="path">路径</param>
        public DirHelper(string path)
        {
            // Null or empty input leaves the helper invalid; IsPathNameValid also rejects leading
            // or trailing spaces and invalid path characters.
            if (string.IsNullOrEmpty(path))
                return;

            //除去不合法路径字符
            if (!FileHelper.IsPathNameValid(path))
                return;

            //去除首尾空白，正规化斜杠方向。
            string[] arrDir = path.Replace("/", "\\").Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // After slashes are normalised, C:/a//b splits into C:, a and b. Empty pieces are
            // dropped by the split, and whitespace-only pieces are skipped here.
            foreach (string curDir in arrDir)
            {
                //不记录空名称路径段
                if (curDir.Trim() == "")
                    continue;
                _listDir.Add(curDir.Trim());
            }

            if (_listDir.Count == 0)
                return;

            string first = _listDir.First();

            //如果首个路径段为标准根目录
            bool isRoot = first.Length == 2 && first[1] == ':';

            //首个路径段为根目录，查看合法性
            if (isRoot)
            {
                // The drive is taken out of the list before the per-segment check because its
                // colon would fail IsFileNameValid; a non-letter such as 1: empties the list.
                if ((first[0] >= 'a' && first[0] <= 'z') || (first[0] >= 'A' && first[0] <= 'Z'))
                {
                    _listDir.RemoveAt(0);
                }
                else
                {
                    _listDir.Clear();
                    return;
                }
            }

            //合法性检验
            foreach (string curPath in _listDir)
            {
                // One bad segment clears the whole list, so a partial path is never kept.
                if (!FileHelper.IsFileNameValid(curPath))
                {
                    _listDir.Clear();
                    return;
                }
            }

            //加回根目录
            if (isRoot)
                _listDir.Insert(0, first);

        }

        /// <summary>
        /// 重载输出函数为Dir
        /// </summary>
        public override string ToString()
        {
            return Dir;
        }
    }

}
