/*
 * Base model that gives each entity an integer ID and a PropertyChanged event. Subclasses raise
 * that event by property name through SendPropertyChanged, so bound WPF views refresh.
 */
using System.ComponentModel;

namespace CysaDex.EntityModel
{
    /// <summary>
    /// 最基本的Model
    /// </summary>
    public class BaseEntity : INotifyPropertyChanged
    {
        /// <summary>
        /// 标识ID
        /// </summary>
        public int ID { get; set; }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// 属性更改通知事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void SendPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));  
        }
        #endregion INotifyPropertyChanged Members
    }
}
