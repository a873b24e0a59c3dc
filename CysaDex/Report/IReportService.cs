/*
 * Contract for a report service. It holds report metadata and can load it, print or preview a
 * report by UID with named parameter values, save and delete reports, and raise events when the
 * list changes or a report is removed.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Xml;

namespace CysaDex.Report
{
    public interface IReportService
    {
        List<CysaDex.ReportDesigner.ReportMeta> Reports { get; }

        bool LoadReports();

        /// <summary>
        /// 同步 或者 异步打印报表
        /// </summary>
        /// <param name="reportUID"></param>
        /// <param name="parameterValues"></param>
        /// <param name="dataSource"></param>
        /// <param name="asynPrint">是否使用异步打印</param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool PrintReport(string reportUID, Dictionary<string, object> parameterValues, object dataSource, bool asynPrint, out string message);

        Window PrintPreview(string reportUID, Dictionary<string, object> parameterValues, out string message);

        // 保存报表
        CysaDex.ReportDesigner.ReportMeta SaveReport(System.Xml.Linq.XElement xElement, double width, double height, double marginMM, string reportName, bool isDefault, out string message);

        bool SaveReport(CysaDex.ReportDesigner.ReportMeta report, out string message);

        bool DeleteReport(CysaDex.ReportDesigner.ReportMeta report);

        event Action<IReportService> ReportsChanged;

        /// <summary>
        /// Handlers receive both the service and the report that was removed.
        /// </summary>
        event Action<IReportService, CysaDex.ReportDesigner.ReportMeta> ReportDeleted;
    }
}
