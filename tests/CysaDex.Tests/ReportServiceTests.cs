/*
 * Checks ReportService against its report folder on disk, and GenericTypeScanner against the
 * IScanned types declared here. FreshService deletes the folder first, so each test starts with no
 * report files. Saving, loading and deleting all go through files in that folder. As its list
 * changes, the service raises ReportsChanged and ReportDeleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CysaDex.Report;
using CysaDex.ReportDesigner;
using CysaDex.Utility;
using Xunit;

namespace CysaDex.Tests
{
    /// <summary>
    /// Of these four types, only Scanned is concrete with a parameterless constructor.
    /// </summary>
    public interface IScanned { }
    public class Scanned : IScanned { }
    public abstract class AbstractScanned : IScanned { }
    public class NeedsArgument : IScanned { public NeedsArgument(int x) { } }

    public class ReportServiceTests
    {
        static string Folder => ReportHelp.GetReportFileDirectory();

        static ReportService FreshService()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return new ReportService();
        }

        [Fact]
        public void LoadReportsCreatesFolderSkipsNonXmlAndReadsDefaults()
        {
            var service = FreshService();
            Assert.True(service.LoadReports());
            Assert.True(Directory.Exists(Folder));
            Assert.Empty(service.Reports);

            File.WriteAllText(Path.Combine(Folder, "plain.xml"), "<Report />");
            // These attribute names differ in case from those the service writes, yet they are
            // read. Missing ones default to width 240, height 100 and margin 0.
            File.WriteAllText(Path.Combine(Folder, "sized.xml"), "<Report isdefault=\"true\" WIDTH=\"80\" Height=\"50\" PrintMargin=\"3\" />");
            File.WriteAllText(Path.Combine(Folder, "broken.xml"), "not xml");
            Assert.True(service.LoadReports());

            var plain = service.Reports.Single(x => x.Name == "plain");
            Assert.Equal((240d, 100d, 0d, false), (plain.Width, plain.Height, plain.PrintMargin, plain.IsDefault));
            var sized = service.Reports.Single(x => x.Name == "sized");
            Assert.Equal((80d, 50d, 3d, true), (sized.Width, sized.Height, sized.PrintMargin, sized.IsDefault));
            // The file that is not XML is skipped without failing the load, so two reports are
            // listed.
            Assert.Equal(2, service.Reports.Count);
        }

        [Fact]
        public void SaveDeleteAndPrintWithoutTemplates()
        {
            var service = FreshService();
            var events = new List<string>();
            service.ReportsChanged += s => events.Add("changed");
            service.ReportDeleted += (s, r) => events.Add("deleted " + r.Name + " " + s.Reports.Count);

            // A null report prints nothing and sets the message to 无磅单.
            Assert.False(service.PrintReport(null, new Dictionary<string, object>(), null, false, out string message));
            Assert.Equal("无磅单", message);

            var ticket = service.SaveReport(new XElement("Report"), 80, 50, 2, "Ticket", true, out message);
            Assert.Equal(Path.Combine(Folder, "Ticket.xml"), ticket.Uri);
            var saved = XElement.Load(ticket.Uri);
            Assert.Equal(("true", "80", "50", "2"), ((string)saved.Attribute("IsDefault"), (string)saved.Attribute("Width"), (string)saved.Attribute("Height"), (string)saved.Attribute("PrintMargin")));
            // A name that already holds a dot becomes the file name as is, with no .xml added.
            Assert.Equal(Path.Combine(Folder, "Ticket.v2"), service.SaveReport(new XElement("Report"), 1, 1, 0, "Ticket.v2", false, out message).Uri);

            // A same-named report updates the listed entry in place and raises no ReportsChanged.
            var again = new ReportMeta { Name = "Ticket", Uri = "Ticket", Content = new XElement("Report"), Width = 90 };
            Assert.True(service.SaveReport(again, out message));
            Assert.Same(ticket, service.Reports.Single(x => x.Name == "Ticket"));
            Assert.Equal(90, ticket.Width);
            Assert.Equal(new[] { "changed", "changed" }, events);

            File.Delete(ticket.Uri);
            Assert.True(service.DeleteReport(ticket));
            // Deleting succeeds though the file is gone. ReportDeleted fires after the entry
            // leaves the list (count 1, Ticket.v2 left) and before ReportsChanged.
            Assert.Equal(new[] { "changed", "changed", "deleted Ticket 1", "changed" }, events);
        }

        [Fact]
        public void ScannerCreatesEachConcreteTypeWithDefaultConstructor()
        {
            var found = GenericTypeScanner.Scan<IScanned>(new List<Assembly> { typeof(ReportServiceTests).Assembly });
            // Abstract types and types lacking a parameterless constructor are skipped. Each found
            // type maps to a new instance of itself.
            Assert.Equal(new[] { typeof(Scanned) }, found.Keys.ToArray());
            Assert.IsType<Scanned>(found[typeof(Scanned)]);
        }
    }
}
