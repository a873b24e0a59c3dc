/*
 * Defines the parameter value-type codes and a parameter item whose string Value raises two
 * notifications when it changes: first the item's own ValueChanged event with the old value, then
 * the inherited PropertyChanged for "Value". The constructors fill in the name, value, type and
 * grouping fields. They assign Value through the property, so a non-null starting value runs the
 * notification path, although no handler can be attached at that point. A separate
 * PropertyChangedBase keeps its event out of serialization. It pairs with an extension method that
 * reads a property name from a lambda, so callers need no string literals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Practices.Prism.ViewModel;

namespace CysaDex.EntityModel.Utility
{
    /// <summary>
    /// 参数值类型定义
    /// </summary>
    public enum DataType
    {
        NONE = 0,              // 未定义或未知
        BOOL = 1,              // 布尔
        BYTE = 3,               // BYTE
        SHORT = 4,              // 短整型
        WORD = 5,               // WORD
        TIME = 6,              // 时间
        INT = 7,               // 整型
        FLOAT = 8,             // 浮点型
        SYS = 9,               // 系统字符串类型
        STR = 11,              // ASCII字符串类型的系统数据
        UnicodeSTR = 13,       // Unicode字符串类型的系统数据
        Enum = 15,             // 枚举类型的系统数据(该类型异常的系统数据一般会增加枚举信息)

        Raw = 1024,            // 原码数据
        /// <summary>
        /// Array sits on its own bit (0x0800 = 2048), so it can be combined with a base code; for
        /// example, Array | BYTE gives 2048 + 3 = 2051.
        /// </summary>
        Array = 0x0800,      // 数组数据(使用位标记，它能作为别的数据类型的标记，如?BYTE)
        Ip = 0x1000             //IP address DataType
    }
    /// <summary>
    /// 参数值改变事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="oldValue"></param>
    public delegate void ParamValueChangedHandler(BasicParamItem sender, string oldValue);
    /// <summary>
    /// 基本的参数项定义
    /// </summary>
    [Serializable()]
    public class BasicParamItem:BaseEntity
    {
        /// <summary>
        /// 所属模块表示，作为（Ownner == null）结果的补充++2013 01231
        /// </summary>
        public string OwnerFlag { get; set; }
        /// <summary>
        /// 用于分组
        /// </summary>
        public string GroupFlag { get; set; }
        /// <summary>
        /// 参数名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 项所属者（WPF应用程序应使用委托实现）
        /// </summary>
        public object Owner { get; set; }

        /// <summary>
        /// 对于字典选择类型应有字典数据存储对象
        /// </summary>
        public System.Collections.IEnumerable DataSource { get; set; }
        /// <summary>
        /// 参数值类型
        /// </summary>
        public DataType DataType { get; set; }
        /// <summary>
        /// View扩展使用
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// 参数值（增加NotifyPropertyChanged通知事件）
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set
            {
                // The old value is captured first so ValueChanged handlers can receive it. The new
                // value is always stored, but notifications fire only when the strings differ by
                // value; null to "" counts as a change, while setting an equal string raises
                // nothing.
                string oldV = m_value;
                m_value = value;
                if (oldV != value)
                {
                    if (ValueChanged != null)
                    {
                        // ValueChanged runs before PropertyChanged, and by then Value already
                        // returns the new string.
                        ValueChanged(this, oldV);
                    }
                    SendPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Starts as null, so assigning null to a fresh item raises no notification.
        /// </summary>
        private string m_value = null;

        public event ParamValueChangedHandler ValueChanged;

        public BasicParamItem()
        { }

        public BasicParamItem(string strName, string paramValue, DataType dataType, string paramGroup = null, string tagName = null)
        {
            Name = strName;
            Value = paramValue;
            DataType = dataType;
            TagName = tagName;
            GroupFlag = paramGroup;
        }
        public BasicParamItem(string strName, int paramID, string paramValue, DataType dataType, string paramGroup = null, string tagName = null)
        {
            Name = strName;
            Value = paramValue;
            ID = paramID;
            DataType = dataType;
            TagName = tagName;
            GroupFlag = paramGroup;
        }

        /// <summary>
        /// BasicParamItem
        /// </summary>
        /// <param name="ownerFlag"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        public BasicParamItem(string ownerFlag, string name, string value, DataType type = DataType.UnicodeSTR)
        {
            OwnerFlag = ownerFlag;
            // For items built this way, Owner holds the same string as OwnerFlag rather than an
            // owning object.
            Owner = ownerFlag; // 此字段冗余
            Name = name;
            Value = value;
            DataType = type;
        }
    }
    #region PropChangedEx
    [Serializable]
    public class PropertyChangedBase: INotifyPropertyChanged
    {
        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated backing field of the
        /// event, so subscribers are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// PropertyChanged Expression
    /// </summary>
    public static class PropertyChangedEx
    {
        public static void NotifyPropertyChanged<T, TProperty>(this T propChangedBase, System.Linq.Expressions.Expression<Func<T, TProperty>> expression)
            where T : PropertyChangedBase
        {
            // Only a member-access body yields a name; for x => x.A.Length the name is the
            // outermost member, "Length". Any other body shape, such as a method call, throws
            // NotImplementedException.
            var lambda = expression.Body as System.Linq.Expressions.MemberExpression;
            if (lambda != null)
            {
                var propertyName = lambda.Member.Name;
                propChangedBase.NotifyPropertyChanged(propertyName);
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
    #endregion
}
