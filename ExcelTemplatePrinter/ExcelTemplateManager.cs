/*
 * Opens "<name>.xls" from the process's current directory for reading while letting others keep
 * writing it; any failure, such as a missing file, returns null, and ownership of the stream
 * passes to the caller.
 */
using System;
using System.IO;

namespace ExcelTemplatePrinter
{
    public static class ExcelTemplateManager
    {
        public static Stream GetTemplateSteam(string templdateName)
        {
            string fullPath = Path.Combine( Environment.CurrentDirectory,
                string.Format("{0}.xls",templdateName ));

            try
            {
                FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                return stream;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
