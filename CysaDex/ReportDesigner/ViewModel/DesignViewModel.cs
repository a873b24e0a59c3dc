using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CysaDex.Report;
using CysaDex.ReportDesigner.DesignProvider;
using Microsoft.Practices.Prism.ViewModel;

namespace CysaDex.ReportDesigner.ViewModel
{
    /// <summary>
    /// 设计器的ViewModel：数据项和打开磅单的委托（报表服务由画布持有，构造参数照DesinerMainWin的调用保留）
    /// </summary>
    public class DesignViewModel
    {
        public DesignViewModel(List<ReportParameter> dataItems, IReportService reportService, Action<ReportMeta> editReport)
        {
            DataItems = dataItems ?? new List<ReportParameter>();
            EditReport = editReport;
            DesignContext = new DesignContext();
            // 与ReportService.ShowDesignUI一样，把数据项交给各DesignMeta
            DesignMetaManager.Instance.SupportDesignMeta.Values.ToList().ForEach(x => x.BindDataItems = DataItems);
        }

        /// <summary>
        /// 可绑定的数据项
        /// </summary>
        public List<ReportParameter> DataItems { get; private set; }

        /// <summary>
        /// 在画布上打开磅单
        /// </summary>
        public Action<ReportMeta> EditReport { get; private set; }

        public DesignContext DesignContext { get; private set; }
    }

    /// <summary>
    /// 当前设计状态：选中的元素及其位置（毫米）
    /// </summary>
    public class DesignContext : NotificationObject
    {
        private Control m_selectedItem = null;
        public Control SelectedItem
        {
            get { return m_selectedItem; }
            set { m_selectedItem = value; RaisePropertyChanged(() => SelectedItem); }
        }

        private double m_designedItemLeft = 0;
        public double DesignedItemLeft
        {
            get { return m_designedItemLeft; }
            set { m_designedItemLeft = value; RaisePropertyChanged(() => DesignedItemLeft); }
        }

        private double m_designedItemTop = 0;
        public double DesignedItemTop
        {
            get { return m_designedItemTop; }
            set { m_designedItemTop = value; RaisePropertyChanged(() => DesignedItemTop); }
        }
    }
}
