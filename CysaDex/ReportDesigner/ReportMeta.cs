using Microsoft.Practices.Prism.ViewModel;
using System;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// 报表元数据
    /// </summary>
    public class ReportMeta : NotificationObject
    {
        /// <summary>
        /// 报表名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 报表Uri
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Only IsDefault, Width, Height and PrintMargin raise PropertyChanged, and only when the
        /// value really changes. Name, Uri and Content do not notify.
        /// </summary>
        private bool m_isDefault = false;
        /// <summary>
        /// 是否为默认磅单 打印时优选打印默认磅单 如果没有默认磅单 则打印第一个
        /// </summary>
        public bool IsDefault
        {
            get { return m_isDefault; }
            set
            {
                var oldValue = m_isDefault;
                m_isDefault = value;

                if (oldValue != value)
                    RaisePropertyChanged(() => IsDefault);
            }
        }

        private double m_width = 0;
        /// <summary>
        /// 宽度 单位毫米
        /// </summary>
        public double Width
        {
            get { return m_width; }
            set
            {
                var oldValue = m_width;
                m_width = value;

                if (oldValue != value)
                    RaisePropertyChanged(() => Width);
            }
        }

        private double m_height = 0;
        /// <summary>
        /// 高度
        /// </summary>
        public double Height
        {
            get { return m_height; }
            set
            {
                var oldValue = m_height;
                m_height = value;

                if (oldValue != value)
                    RaisePropertyChanged(() => Height);
            }
        }

        /// <summary>
        /// SaveReport fills this from its marginMM argument, so it is in millimetres.
        /// </summary>
        private double m_printMargin = 0;
        /// <summary>
        /// 页面边距
        /// </summary>
        public double PrintMargin {
            get { return m_printMargin; }
            set
            {
                var oldValue = m_printMargin;
                m_printMargin = value;

                if (oldValue != value)
                    RaisePropertyChanged(() => PrintMargin);
            }
        }

        /// <summary>
        /// 磅单内容
        /// </summary>
        public object Content {get;set;}
        
    }
}
