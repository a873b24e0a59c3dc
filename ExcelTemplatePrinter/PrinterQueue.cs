/*
 * Collects the cell printers of one sheet into per-type containers and then runs those containers
 * against a shared context. Add files each printer under its runtime type, creating that type's
 * container the first time it appears. PrintData orders the containers and lets each one print.
 * PrintDataOnSheet builds every printer for the sheet before calling PrintData, so all containers
 * are complete before any cell is written.
 */
using System;
using System.Collections.Generic;

using ExcelTemplatePrinter.Interfaces;

namespace ExcelTemplatePrinter
{
    /// <summary>
    /// Groups printers by concrete type, one container per type, created from the printer's
    /// ContainerType.
    /// </summary>
    internal class PrinterQueue
    {
        private IDictionary<Type, ICellPrinterContainer> printerList = null;

        public PrinterQueue()
        {
            printerList = new Dictionary<Type, ICellPrinterContainer>();
        }

        public void AddRange(IEnumerable<ICellPrinter> cellPrinters)
        {
            foreach (ICellPrinter cellPrinter in cellPrinters)
                Add(cellPrinter);
        }

        public void Add(ICellPrinter cellPrinter)
        {
            Type cellType = cellPrinter.GetType();

            ICellPrinterContainer container = null;

            if (!printerList.ContainsKey(cellType))
            {
                // ContainerType needs a public parameterless constructor and must implement
                // ICellPrinterContainer, otherwise container is null.
                container = Activator.CreateInstance(cellPrinter.ContainerType) as ICellPrinterContainer;

                // The key is the printer's runtime type, not its ContainerType, so two printer
                // types that share a container type still get separate containers.
                printerList.Add(cellType, container);
            }
            else
                container = printerList[cellType];

            container.Add(cellPrinter);
        }

        public void PrintData(ExcelTemplateContext context, Event.PrintingSheetEventHandler printingSheet)
        {
            try
            {
                // Sorting works on a copied list, so the dictionary itself stays unchanged.
                List<ICellPrinterContainer> containers = new List<ICellPrinterContainer>(printerList.Values);

                // Containers run in ascending Priority. List.Sort is unstable, so equal priorities
                // have no fixed order.
                containers.Sort(delegate(ICellPrinterContainer container1, ICellPrinterContainer container2)
                {
                    if (container1.Priority == container2.Priority) return 0;
                    else return container1.Priority > container2.Priority ? 1 : -1;
                });

                foreach (ICellPrinterContainer container in containers)
                {
                    // Only loop-row containers receive the PrintingSheet handler. Subscribing a
                    // null handler adds nothing.
                    if (container is Contianers.LoopRowCellPrinterContainer loopRowContainer)
                        loopRowContainer.PrintingSheet += printingSheet;
                    // Each container prints all of its printers before the next container starts.
                    container.PrintData(context);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
