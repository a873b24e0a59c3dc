using System;
using System.Collections.Generic;
using System.Windows;

using UIStudio;
using CysaDex.Report;

namespace CysaDex.ReportDesigner
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Closing a window does not end the process in this mode. Only an explicit Shutdown
            // call does.
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            base.OnStartup(e);

            // These keys are the fields templates bind to when printing. The data type decides
            // which control the designer shows.
            List<ReportParameter> paras = new List<ReportParameter>();
            paras.Add(new ReportParameter("TareWeight", "皮重", typeof(Double)));
            paras.Add(new ReportParameter("GrossWeight", "毛重", typeof(Double)));
            paras.Add(new ReportParameter("NetWeight", "净重", typeof(Double)));
            paras.Add(new ReportParameter("Operater", "司磅员", typeof(string)));
            DesinerMainWin window = new DesinerMainWin(paras, null, new ReportService());
            window.ShowDialog();
            // The designer was the only window, so closing it ends the program.
            Shutdown();
        }
    }
}
