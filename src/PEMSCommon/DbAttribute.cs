/*
 * Marks public properties of entity classes with column metadata: name, key and auto-increment
 * flags, string length, nullability, decimal precision and scale, and three custom index flags.
 * GetDbAttributes collects the marked properties of a type by reflection, pairing each with its
 * attribute. IsValidDecimalConfig checks that the precision and scale values fit together.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PEMSCommon
{
    /// <summary>
    /// 数据库表的列属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DbAttribute : Attribute
    {
        #region 公共属性
        /// <summary>
        /// 列名
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// 是否为主键
        /// </summary>
        public Boolean IsPrimaryKey { get; set; }
        /// <summary>
        /// 是否自增
        /// </summary>
        public bool IsAutoIncrement { get; set; }
        /// <summary>
        /// 字符串长度,当类型是字符串类时有效
        /// </summary>
        public Int32 StringLen { get; set; }
        /// <summary>
        /// 空值设置，默认为不允许为空
        /// </summary>
        public Boolean CanBeNull { get; set; }
        /// <summary>
        /// 小数数字总长度
        /// </summary>
        public Int32 DecimalLen { get; set; }
        /// <summary>
        /// 小数点右侧用以存储小数位数，
        /// 若无此列则小数点,-1 为标志无此列，有此列要求此数的值在 -1 ~长度 之间
        /// </summary>
        public Int32 DecimalDigits { get; set; }
        /// <summary>
        /// 是否是自定义索引1
        /// </summary>
        public Boolean IsCustomIndex1 { get; set; }
        /// <summary>
        /// 是否是自定义索引2
        /// </summary>
        public Boolean IsCustomIndex2 { get; set; }
        /// <summary>
        /// 是否是自定义索引3
        /// </summary>
        public Boolean IsCustomIndex3 { get; set; }
        #endregion

        #region 构造
        /// <summary>
        /// 构造函数
        /// </summary>
        public DbAttribute()
        {
            // -1 means there is no scale setting; without it the default 0 would read as "zero
            // decimal places".
            DecimalDigits = -1;
        }
        #endregion

        #region 静态方法
        /// <summary>
        /// 获取实体类中的数据库列属性
        /// </summary>
        /// <param name="type"></param>
        /// <returns>列表</returns>
        public static List<KeyValuePair<PropertyInfo, DbAttribute>> GetDbAttributes(Type type)
        {
            // Only public instance properties are examined, in the order GetProperties returns
            // them, which .NET does not guarantee.
            var list = new List<KeyValuePair<PropertyInfo, DbAttribute>>();

            var propertys = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var p in propertys)
            {
                try
                {
                    // The attribute does not allow multiples, so attributes[0] is the only one; a
                    // property whose attributes cannot be read is skipped silently by the catch.
                    var attributes = p.GetCustomAttributes(typeof(DbAttribute), false) as DbAttribute[];
                    if (attributes == null || attributes.Length == 0)
                        continue;

                    list.Add(new KeyValuePair<PropertyInfo, DbAttribute>(p, attributes[0]));
                }
                catch
                {
                    continue;
                }
            }

            return list;
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 检验DecimaL的合法性
        /// </summary>
        /// <returns>
        /// true 没有问题
        /// false 有问题
        /// </returns>
        public bool IsValidDecimalConfig()
        {
            // Precision must be 1 to 38 and scale -1 to precision: Len 10 with Digits 4 passes,
            // Len 10 with Digits 11 fails, and Len 0 fails whatever the scale.
            if (DecimalLen < 1 || DecimalLen > 38)
                return false;
            if (DecimalDigits < -1 || DecimalDigits > DecimalLen)
                return false;
            return true;
        }
        #endregion
    }

}
