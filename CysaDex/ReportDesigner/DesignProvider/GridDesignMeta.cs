/*
 * Builds and edits a bordered table for the report designer. The table is a WPF Grid whose lines
 * are GridSplitter children and whose cells are CellDesignerItem children. InstanceFactoryFunc
 * leads to CreateInstance, which asks the user for a row and column count and then builds the
 * table in CreateGrid. ContextMenuProvider binds the MergeCells and SplitCell commands on a given
 * grid and adds matching menu items. The merge and split handlers find the selected cells, trim,
 * extend or add splitters along the affected inner boundaries, and then replace the cells. All of
 * this depends on one shared layout rule: a horizontally stretched splitter is a row line and a
 * vertically stretched one is a column line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using UIStudio;
using CysaDex.EntityModel.Utility;
using CysaDex.ReportDesigner.DesignEntity;

namespace CysaDex.ReportDesigner.DesignProvider
{
    public class GridDesignMeta : BaseDesignMeta
    {
        /// <summary>
        /// Both commands are static and shared by every grid; each grid gets its own handlers
        /// through the CommandBindings added in ContextMenuProvider.
        /// </summary>
        public static RoutedCommand MergeCells=new RoutedCommand();
        public static RoutedCommand SplitCell = new RoutedCommand();

        public override string UID
        {
            get
            { return "GridProvider"; }
        }

        public override Type InstanceType
        {
            get { return typeof(Grid); }
        }

        /// <summary>
        /// The static cache holds a delegate bound to whichever instance first read
        /// InstanceFactoryFunc, so later instances reuse that instance's CreateInstance.
        /// </summary>
        private static Func<Point?, List<ReportParameter>, object, UIElement> m_s_factoryFunc = null;
        public override Func<Point?, List<ReportParameter>, object, UIElement> InstanceFactoryFunc
        {
            get
            {
                if (m_s_factoryFunc == null)
                {
                    m_s_factoryFunc = CreateInstance;
                }
                return m_s_factoryFunc;
            }
        }

        public override Action<ContextMenu, UIElement> ContextMenuProvider
        {
            get
            {
                // x is the menu being filled and y the element it belongs to. The bindings are
                // added to the grid itself, and each menu item targets it, so executing or
                // querying the command routes to the handlers in this class with the grid as
                // sender.
                return (x, y) =>
                {
                    (y as Grid).CommandBindings.Add(new CommandBinding(MergeCells, MergeCells_Executed, MergeCells_Enabled));
                    (y as Grid).CommandBindings.Add(new CommandBinding(SplitCell, SplitCell_Executed, SplitCell_Enabled));
                    x.Items.Add(new MenuItem { Header = "合并单元格", Command=MergeCells,CommandTarget=y });
                    x.Items.Add(new MenuItem { Header = "拆分单元格", Command = SplitCell, CommandTarget = y });                   
                };
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or the input is invalid, so the caller gets no
        /// element in either case; otherwise returns a fresh table from CreateGrid.
        /// </summary>
        private UIElement CreateInstance(Point? viewPosition, List<ReportParameter> dataItems, object createParam)
        {
            BaseInputView regInput = new BaseInputView("添加表格选项", new List<BasicParamItem> { new BasicParamItem(null, "行数","3",DataType.INT), new BasicParamItem(null,"列数","5",DataType.INT)
                });
            // With a position, the input dialog opens at that point; without one it is centred on
            // the screen.
            if (viewPosition != null)
            {
                regInput.WindowStartupLocation = WindowStartupLocation.Manual;
                regInput.Left = viewPosition.Value.X;
                regInput.Top = viewPosition.Value.Y;
            }
            else
            {
                regInput.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // ShowDialog blocks until the dialog closes; a null InputValues means no values were
            // confirmed, so nothing is created.
            regInput.ShowDialog();
            if (regInput.InputValues == null) { return null; }
            int rowCount=2;
            int colCount=2;
            // Both fields must parse as integers in the range 1 to 100; for example rows "0",
            // columns "101" or a non-numeric entry all show the message and return null.
            if (!(Int32.TryParse(regInput.InputValues["行数"], out rowCount) && rowCount >= 1 && rowCount <= 100 && Int32.TryParse(regInput.InputValues["列数"], out colCount) && colCount >= 1) || colCount >100)
            {
                Splash.Show("无效的行[1--100]或列[1--100]");
                return null;
            }

            return CreateGrid(rowCount, colCount);
        }


        /// <summary>
        /// Every row and column gets an equal star share. Splitters mark the lines: a row line at
        /// row i is aligned to the top of row i, so it sits between rows i-1 and i. The bottom
        /// border is the last row's splitter aligned to the bottom; columns work the same way with
        /// left and right. Merge and split later look splitters up by this row or column index and
        /// these alignments.
        /// </summary>
        private Grid CreateGrid(int rowCount, int colCount)
        {
            Grid table = new DesignedGrid();
            for (int i = 0; i < rowCount; i++)
            {
                table.RowDefinitions.Add(new RowDefinition { Height=new GridLength(1,GridUnitType.Star) });
            }
            for (int i = 0; i < colCount; i++)
            {
                table.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
           
        
            #region 创建分隔
            // rowCount+1 horizontal lines are added, and the two outer borders are 2 thick while
            // inner lines are 1. For 3 rows, i=0,1,2 sit at the top of rows 0,1,2, and i=3 sits at
            // the bottom of row 2.
            for (int i = 0; i < rowCount + 1; i++)
            {
                GridSplitter splitter = new GridSplitter
                {
                    Height = (i == 0 || i == rowCount) ? 2 : 1,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = i == rowCount ? VerticalAlignment.Bottom : VerticalAlignment.Top,
                    Foreground = Brushes.Black,
                    Background=Brushes.Black
                };
                table.Children.Add(splitter);
                // The extra bottom border cannot use row index rowCount, which does not exist, so
                // it shares the last row and relies on its Bottom alignment.
                Grid.SetRow(splitter, i < rowCount ? i : rowCount-1);
                Grid.SetColumnSpan(splitter, colCount);
               
            }

            // This mirrors the row lines: colCount+1 vertical lines, each spanning every row. The
            // last one shares the final column and is aligned to its right edge.
            for (int i = 0; i < colCount + 1; i++)
            {
                GridSplitter splitter = new GridSplitter
                {
                    Width = (i == 0 || i == colCount) ? 2 : 1,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = i == colCount ? HorizontalAlignment.Right : HorizontalAlignment.Left,
                    Foreground=Brushes.Black,
                    Background=Brushes.Black
                };
                table.Children.Add(splitter);
                Grid.SetColumn(splitter, i < colCount ? i : colCount-1);
                Grid.SetRowSpan(splitter, rowCount);
                
            }
            #endregion
            

            // One 1x1 cell is created for each row and column position, so a 3x5 table ends up
            // with 4 row lines, 6 column lines and 15 cells as children.
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    // The Label is not hit-testable, so mouse input passes through it to the
                    // CellDesignerItem underneath. Cells start unselected.
                    CellDesignerItem child = new CellDesignerItem(Guid.NewGuid())
                    {
                        Content = new Label
                        {
                            IsHitTestVisible = false,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            SnapsToDevicePixels=true
                        },
                         IsSelected = false
                    };
                    table.Children.Add(child);
                    Grid.SetRow(child, i);
                    Grid.SetColumn(child, j);
                }
            }
            return table;
        }
        /// <summary>
        /// Collects the children that implement ISelectable and report IsSelected, keeping their
        /// child order. Merge and split treat these as the cells to act on.
        /// </summary>
        private List<UIElement> GetSelectedCells(Grid table)
        {

            List<UIElement> selectedCells = new List<UIElement>();
            foreach (UIElement item in table.Children)
            {
                ISelectable cell = item as ISelectable;
                if (cell == null || !cell.IsSelected)
                {
                    continue;
                }
                selectedCells.Add(item);            
            }
            return selectedCells;
        }

        /// <summary>
        /// Column lines are recognised only by VerticalAlignment.Stretch, and both outer borders
        /// are included. Callers filter the result by column index.
        /// </summary>
        private List<GridSplitter> GetColSplitters(Grid table)
        {
            List<GridSplitter> columnSplitters = new List<GridSplitter>();
            foreach (UIElement child in table.Children)
            {
                GridSplitter splitter = child as GridSplitter;
                if (splitter == null)
                {
                    continue;
                }
                if (splitter.VerticalAlignment == VerticalAlignment.Stretch)
                {
                    columnSplitters.Add(splitter);
                }
            }
            return columnSplitters;
        }

        /// <summary>
        /// Row lines are recognised only by HorizontalAlignment.Stretch, and both outer borders are
        /// included.
        /// </summary>
        private List<GridSplitter> GetRowSplitters(Grid table)
        {
            List<GridSplitter> rowSplitters = new List<GridSplitter>();
            foreach (UIElement child in table.Children)
            {
                GridSplitter splitter = child as GridSplitter;
                if (splitter == null)
                {
                    continue;
                }
                if (splitter.HorizontalAlignment == HorizontalAlignment.Stretch)
                {
                    rowSplitters.Add(splitter);
                }
            }
            return rowSplitters;
        }


        /// <summary>
        /// Merges the selected cells into one cell covering their bounding rectangle. It rejects
        /// selections that do not fill that rectangle, removes or trims the line segments inside
        /// it, and then replaces the selected cells with one spanning, selected cell.
        /// </summary>
        private void MergeCells_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            List<UIElement> selectedCells = GetSelectedCells(grid);

            // The bounding box includes spans: a cell at row 1 with RowSpan 3 gives row 1 to
            // rowMin and row 3 to rowMax.
            int rowMin = selectedCells.Select(x => Grid.GetRow(x)).Min();
            int colMin = selectedCells.Select(x => Grid.GetColumn(x)).Min();
            int rowMax = selectedCells.Select(x => Grid.GetRow(x) + (Grid.GetRowSpan(x) > 1 ? Grid.GetRowSpan(x) - 1 : 0)).Max();
            int colMax = selectedCells.Select(x => Grid.GetColumn(x) + (Grid.GetColumnSpan(x) > 1 ? Grid.GetColumnSpan(x) - 1 : 0)).Max();
            
            //待合并的选区的行数，列数
            int rowSpan = rowMax - rowMin + 1;
            int colSpan = colMax - colMin + 1;


            // Each grid position inside the bounding box is marked 1 when some selected cell
            // covers it. Spans are expanded, so a 2x2 merged cell marks four entries.
            int[,] array = new int[rowSpan,colSpan];
            //选中矩阵标记
            foreach (var selCell in selectedCells)
            {
                var rowI = Grid.GetRow(selCell)-rowMin;
                var colI = Grid.GetColumn(selCell)-colMin;
                var rSpan = Grid.GetRowSpan(selCell);
                var cSpan = Grid.GetColumnSpan(selCell);

                for (int i = 0; i < rSpan; i++)
                {
                    for (int j = 0; j < cSpan; j++)
                    {
                        array[rowI+i, colI+j] = 1;
                    }
                }
               
            }

            // Any unmarked position means the selection is not a filled rectangle. For example,
            // cells (0,0), (0,1) and (1,0) give a 2x2 box whose (1,1) stays 0, so the merge is
            // refused and nothing changes.
            var flatArray = array.Cast<int>();
            if (flatArray.Any(x => x == 0))
            {
                Splash.Show("选中待合并单元格非矩形区域，无法合并");
                return;
            }
                       
            #region 删除行和列分隔符
            //删除列分隔符
            if (colSpan > 1)
            {             
                var colSplitters = GetColSplitters(sender as Grid);
	            // Only the inner column boundaries of the region are visited: columns colMin+1 up
	            // to colMin+colSpan-1. The region's left and right edges stay intact.
	            for (int j = colMin + 1; j < colMin + colSpan; j++)
	            {
                    var currentSplitters = colSplitters.Where(x => Grid.GetColumn(x) == j)
                        .OrderBy(x => Grid.GetRow(x)).ToList();
	                if (currentSplitters.Count == 0) { continue; }
                    foreach (var splitter in currentSplitters)
                    {
                        var row = Grid.GetRow(splitter);
                        var rSpan = Grid.GetRowSpan(splitter);
                        // The right border shares the last column's index but sits on its right
                        // edge, so it is not an inner boundary and must be kept.
                        if (j == grid.ColumnDefinitions.Count - 1 && splitter.HorizontalAlignment == HorizontalAlignment.Right)
                        {
                            continue;
                        }
                        // Segments that end at or above the region's top row are not touched.
                        if (row + rSpan <= rowMin)
                        {
                            continue;
                        }
                        // A segment lying wholly within the region's rows is removed.
                        if (row >= rowMin && row + rSpan <= rowMin + rowSpan)
                        {
                            grid.Children.Remove(splitter);
                        }
                        else if ((row == rowMin && row + rSpan > rowMin + rowSpan) || (row > rowMin && row < rowMin + rowSpan && row + rSpan > rowMin + rowSpan))
                        {
                            // A segment that starts inside the region and runs past its bottom
                            // keeps only the part below. For example, rows 1 to 4 (row 1, span 4)
                            // with a region of rows 1 to 2 becomes row 3, span 2.
                            Grid.SetRow(splitter, rowMin + rowSpan);
                            Grid.SetRowSpan(splitter, row + rSpan - rowMin - rowSpan);
                        }
                        else
                        {
                           
                            // a is the number of rows the segment covers above the region.
                            // Segments wholly below the region also reach this branch but match
                            // neither test, so they are left as they are.
                            int a = rowMin - row;
                            if (row <= rowMin && row + rSpan > rowMin && row + rSpan <= rowMin + rowSpan)
                            {
                               // The segment starts above the region and ends inside it, so only
                               // its upper part is kept.
                               Grid.SetRowSpan(splitter, a);
                            }
                            else if (row < rowMin && row + rSpan > rowMin + rowSpan)
                            {
                                // A segment that crosses the whole region is cut in two. For
                                // example, row 0 with span 5 and a region of rows 1 to 2 leaves
                                // row 0 with span 1, plus a new segment at row 3 with span 2.
                                Grid.SetRowSpan(splitter, a);
                                var newColSplitter = new GridSplitter
                                {
                                    Width = 1,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    Background = splitter.Background
                                };                               
                                grid.Children.Add(newColSplitter);
                                Grid.SetColumn(newColSplitter, j);
                                Grid.SetRow(newColSplitter, rowMin + rowSpan);
                                Grid.SetRowSpan(newColSplitter, row + rSpan - rowMin - rowSpan);
                           }
                        }
                    }
	            }             
            }
            //删除行分隔符
            if (rowSpan > 1)
            {
                var rowSplitters = GetRowSplitters(sender as Grid);
                // The row lines get the same treatment with rows and columns swapped: every inner
                // row boundary of the region is trimmed against columns colMin to
                // colMin+colSpan-1.
                for (int i = rowMin + 1; i < rowMin + rowSpan; i++)
                {
                    var currentSplitters =
                        rowSplitters.Where(x => Grid.GetRow(x) == i).OrderBy(x => Grid.GetColumn(x)).ToList();
                    if (currentSplitters.Count == 0) { continue; }

                    foreach (var splitter in currentSplitters)
                    {
                        var col = Grid.GetColumn(splitter);
                        var cSpan = Grid.GetColumnSpan(splitter);
                        // The bottom border shares the last row's index but sits on its bottom
                        // edge, so it is skipped.
                        if (i == grid.RowDefinitions.Count - 1 &&
                            splitter.VerticalAlignment == VerticalAlignment.Bottom)
                        {
                            continue;
                        }

                        if (col + cSpan <= colMin)
                        {
                            continue;
                        }
                        if (col >= colMin && col + cSpan <= colMin + colSpan)
                        {
                            grid.Children.Remove(splitter);
                        }
                        else if ((col == colMin && col + cSpan > colMin + colSpan) ||
                                 (col > colMin && col < colMin + colSpan && col + cSpan > colMin + colSpan))
                        {
                            // The segment keeps only its part to the right of the region. For
                            // example, columns 1 to 4 with a region of columns 1 to 2 becomes
                            // column 3, span 2.
                            Grid.SetColumn(splitter, colMin + colSpan);
                            Grid.SetColumnSpan(splitter, col + cSpan - colMin - colSpan);
                        }
                        else
                        {
                            
                            
                            // a is the number of columns the segment covers left of the region.
                            // Segments wholly to the right fall through unchanged.
                            int a = colMin - col;

                            if (col <= colMin && col + cSpan > colMin && col + cSpan <= colMin + colSpan)
                            {
                                Grid.SetColumnSpan(splitter, a);
                            }
                            else if (col < colMin && col + cSpan > colMin + colSpan)
                            {
                                // A segment crossing the whole region keeps its left part, and a
                                // new segment on the same row line covers what lies to the right
                                // of the region.
                                Grid.SetColumnSpan(splitter, a);
                                var newRowSplitter = new GridSplitter
                                {
                                    Height = 1,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Top,
                                    Background = splitter.Background
                                };
                                grid.Children.Add(newRowSplitter);
                                Grid.SetRow(newRowSplitter, i);
                                Grid.SetColumn(newRowSplitter, colMin + colSpan);
                                Grid.SetColumnSpan(newRowSplitter, col + cSpan - colMin - colSpan);
                            }                            
                        }
                    }
                }
            }
            #endregion

            //移除所有选中的单元格

            selectedCells.ForEach(x => grid.Children.Remove(x));
            // The merged cell is left selected, so with a single spanning cell selected the split
            // command is available right away.
            CellDesignerItem child = new CellDesignerItem(Guid.NewGuid())
            {
                Content=new Label
                        {
                            IsHitTestVisible=false,
                            HorizontalAlignment=HorizontalAlignment.Stretch,
                            VerticalAlignment=VerticalAlignment.Stretch,
                            SnapsToDevicePixels=true
                        },
                IsSelected = true
            };
            grid.Children.Add(child);
            // The new cell's row, column and spans equal the bounding box, and the rectangle check
            // above guarantees that box was fully covered.
            Grid.SetRow(child, rowMin);
            Grid.SetColumn(child, colMin);
            Grid.SetRowSpan(child, rowSpan);
            Grid.SetColumnSpan(child, colSpan);    
        }
 

        /// <summary>
        /// Merging needs at least two selected cells; a sender that is not a Grid disables the
        /// command.
        /// </summary>
        private void MergeCells_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {

            Grid table = sender as Grid;
            if (table == null) {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = GetSelectedCells(table).Count() > 1;            
        }


        /// <summary>
        /// Splits one spanning cell back into 1x1 cells. It restores each inner line across the
        /// cell by extending a segment that touches the cell, or by adding a new one. It then
        /// replaces the cell with selected 1x1 cells. SplitCell_Enabled allows this only for
        /// exactly one selected cell that spans, so First finds it.
        /// </summary>
        private void SplitCell_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            List<UIElement> selectedCells = GetSelectedCells(grid);
            if (selectedCells.Count > 1)
            {
                return;
            }
   
            var cell = selectedCells.First();
            var selrow = Grid.GetRow(cell);
            var selcol = Grid.GetColumn(cell);
            var selrowSpan = Grid.GetRowSpan(cell);
            var selcolSpan = Grid.GetColumnSpan(cell);
            /***
             * 创建列splitter
             * 
             * 
             * ***/
            #region 添加列splitter
            if (selcolSpan > 1)
            {             
                var colSplitters = GetColSplitters(sender as Grid);
                    
                    // Visits each inner column boundary of the cell, from selcol+1 up to
                    // selcol+selcolSpan-1.
                    for (int j = selcol+1; j < selcol+selcolSpan; j++)
                    {
                        var curColSplitters = colSplitters.Where(x => Grid.GetColumn(x) == j)
                            .OrderBy(x => Grid.GetRow(x)).ToList();

                        // With no segment on this column line, a new line exactly as tall as the
                        // cell is added.
                        if (curColSplitters.Count == 0)
                        {
                            GridSplitter colSplitter = new GridSplitter
                            {
                                Width=1,
                                HorizontalAlignment=HorizontalAlignment.Left,
                                VerticalAlignment=VerticalAlignment.Stretch,
                                Background=Brushes.Black
                            };
                            grid.Children.Add(colSplitter);
                            Grid.SetColumn(colSplitter, j);
                            Grid.SetRow(colSplitter, selrow);
                            Grid.SetRowSpan(colSplitter, selrowSpan);
                        }
                        else
                        {
                            System.Windows.Controls.GridSplitter preSplitter = null;
                            var append = false;
                            foreach (var sp in curColSplitters)
                            {
                               
                                // preSplitter records the last segment examined. When the loop
                                // breaks, it is the segment that was just extended.
                                preSplitter = sp;
                                var row = Grid.GetRow(sp);
                                var rSpan = Grid.GetRowSpan(sp);
                                if (j == grid.ColumnDefinitions.Count - 1 && sp.HorizontalAlignment == HorizontalAlignment.Right)
                                {
                                    continue;
                                }
                                // Segments that neither touch nor overlap the cell's rows are
                                // ignored; a segment ending exactly at selrow or starting exactly
                                // below the cell still qualifies.
                                if (row + rSpan < selrow || row > selrow + selrowSpan)
                                {
                                    continue;
                                }
                                // A segment ending right above the cell is stretched down over it.
                                // For example, row 0 with span 1 above a cell at rows 1 to 2
                                // becomes row 0 with span 3.
                                if (row + rSpan == selrow )
                                {
                                    Grid.SetRowSpan(sp, rSpan + selrowSpan);
                                    append = true;
                                    break;
                                }
                                else if (row == selrow + selrowSpan)
                                {
                                    // A segment starting right below the cell is moved up to the
                                    // cell's top and lengthened by the cell's height.
                                    Grid.SetRow(sp, selrow);
                                    Grid.SetRowSpan(sp, rSpan + selrowSpan);
                                    append = true;
                                    break;
                                }
                            }
                            //没有合并 直接插入新的
                            if (!append)
                            {
                                // No segment touches the cell, so a separate segment covering just
                                // the cell's rows is added, using the existing line's background.
                                GridSplitter colSplitter = new GridSplitter
                                {
                                    Width = 1,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    Background = curColSplitters.First().Background
                                };
                                grid.Children.Add(colSplitter);
                                Grid.SetColumn(colSplitter, j);
                                Grid.SetRow(colSplitter, selrow);
                                Grid.SetRowSpan(colSplitter, selrowSpan);
                            }
                            //有合并的
                            else if(curColSplitters.Count > 1)
                            {
                                // After an extension, the stretched segment may now meet the next
                                // segment on the same line, and the two are joined. For example,
                                // segments at rows 0 to 0 and rows 3 to 4 around a cell at rows 1
                                // to 2: the first grows to span 3, ends at row 3, absorbs the
                                // second and finishes with span 5.
                                var nextSplitter =
                                    curColSplitters.FirstOrDefault(x => Grid.GetRow(x) > Grid.GetRow(preSplitter));
                                if (nextSplitter != null &&
                                    Grid.GetRow(preSplitter) + Grid.GetRowSpan(preSplitter) == Grid.GetRow(nextSplitter))
                                {
                                    var nextSpan = Grid.GetRowSpan(nextSplitter);
                                    grid.Children.Remove(nextSplitter);
                                    Grid.SetRowSpan(preSplitter, Grid.GetRowSpan(preSplitter) + nextSpan);
                                }
                                
                            }

                        }
                     
                    }         
            }
            #endregion

            #region 添加行splitter
            if (selrowSpan > 1)
            {
                var rowSplitters = GetRowSplitters(sender as Grid);

                // Each inner row boundary of the cell is handled the same way, with columns in
                // place of rows.
                for (int i = selrow + 1; i < selrow + selrowSpan; i++)
                {
                    var curRowSplitters = rowSplitters.Where(x => Grid.GetRow(x) == i).OrderBy(x => Grid.GetColumn(x)).ToList();
                    if (curRowSplitters.Count == 0)
                    {                         
                        GridSplitter rowSplitter = new GridSplitter
                        {
                            Height=1,
                            HorizontalAlignment=HorizontalAlignment.Stretch,
                            VerticalAlignment=VerticalAlignment.Top,
                            Background=Brushes.Black
                        };
                        grid.Children.Add(rowSplitter);

                        Grid.SetRow(rowSplitter, i);
                        Grid.SetColumn(rowSplitter, selcol);
                        Grid.SetColumnSpan(rowSplitter, selcolSpan);
                    }
                    else
                    {
                        System.Windows.Controls.GridSplitter preSplitter = null;
                        var append = false;
                        foreach (var sp in curRowSplitters)
                        {
                            
                            preSplitter = sp;
                            var col = Grid.GetColumn(sp);
                            var cSpan = Grid.GetColumnSpan(sp);
                            if (i == grid.RowDefinitions.Count - 1 && sp.VerticalAlignment == VerticalAlignment.Bottom)
                            {
                                continue;
                            }
                            // Only segments touching or overlapping the cell's columns are
                            // considered.
                            if (col + cSpan < selcol || col > selcol + selcolSpan)
                            {
                                continue;
                            }
                            // A segment ending just left of the cell is widened across it; one
                            // starting just right of it is moved left and widened.
                            if (col + cSpan == selcol)
                            {
                                Grid.SetColumnSpan(sp, cSpan + selcolSpan);
                                append = true;
                                break;
                            }
                            else if (col == selcol + selcolSpan)
                            {
                                Grid.SetColumn(sp, selcol);
                                Grid.SetColumnSpan(sp, cSpan + selcolSpan);
                                append = true;
                                break;
                            }
                        }
                        //以上均未匹配的话插入

                        if (!append)
                        {
                            GridSplitter rowSplitter = new GridSplitter
                            {
                                Height = 1,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Top,
                                Background = curRowSplitters.First().Background
                            };
                            grid.Children.Add(rowSplitter);
                            Grid.SetRow(rowSplitter, i);
                            Grid.SetColumn(rowSplitter, selcol);
                            Grid.SetColumnSpan(rowSplitter, selcolSpan);
                        }
                        //若行和列都符合要求，如果这时存在两个行splitter则可能进行了跨两行的阔列单元格的扩充并恢复了该splitter的连续性
                        else if (curRowSplitters.Count > 1)
                        {
                            // This joins the widened segment with the next one on the row when
                            // they now meet end to end, so the row line stays one segment.
                            var nextSplitter =
                                    curRowSplitters.FirstOrDefault(x => Grid.GetColumn(x) > Grid.GetColumn(preSplitter));
                            if (nextSplitter != null &&
                                Grid.GetColumn(preSplitter) + Grid.GetColumnSpan(preSplitter) == Grid.GetColumn(nextSplitter))
                            {
                                var nextSpan = Grid.GetColumnSpan(nextSplitter);
                                grid.Children.Remove(nextSplitter);
                                Grid.SetColumnSpan(preSplitter, Grid.GetColumnSpan(preSplitter) + nextSpan);
                            }
                        }

                    }
                }
            }
            #endregion
            
            //删除当前拆分的单元格
            selectedCells.ForEach(x => grid.Children.Remove(x));

            // The spanning cell is replaced by selrowSpan × selcolSpan 1x1 cells. For example, a
            // cell spanning 2 rows and 3 columns becomes 6 cells. They are left selected, which
            // keeps merge available for them.
            for (int rowIndex = selrow; rowIndex < selrow + selrowSpan; rowIndex++)
            {
                for (int colIndex = selcol; colIndex < selcol + selcolSpan; colIndex++)
                {
                    CellDesignerItem child = new CellDesignerItem(Guid.NewGuid())
                    {
                        Content = new Label
                        {
                            IsHitTestVisible = false,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            SnapsToDevicePixels=true
                        },
                        IsSelected = true
                    };
                    grid.Children.Add(child);
                    Grid.SetRow(child, rowIndex);
                    Grid.SetColumn(child, colIndex);
                    Grid.SetRowSpan(child, 1);
                    Grid.SetColumnSpan(child, 1);               
                }
            }
        }

        /// <summary>
        /// Splitting is enabled only when exactly one cell is selected and it spans more than one
        /// row or column; a sender that is not a Grid disables it.
        /// </summary>
        private void SplitCell_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                e.CanExecute = false;
                return;
            }
            List<UIElement> selectedCells = GetSelectedCells(grid);
            e.CanExecute = selectedCells.Count() == 1 && (Grid.GetRowSpan(selectedCells.First()) > 1 || Grid.GetColumnSpan(selectedCells.First()) > 1);
        }

    }
}
