/*
 * Ruler element that draws a millimetre scale at 96 pixels per inch along its top edge when Mark
 * is Up, and along its bottom edge otherwise. OnRender draws the base line scaled by Zoom percent.
 * It then steps a pixel position from CountShift in one-millimetre increments (96 / 25.4 ≈ 3.78
 * px) until Length is covered, calling DrawLine at each step. DrawLine chooses a long labelled
 * tick, a medium tick or a short tick by how close the position is to a multiple of the major or
 * medium spacing. It places the tick at (position - CountShift) × Zoom / 100. Every property is
 * registered with AffectsRender, so any change redraws the ruler.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;

namespace CysaDex.ReportDesigner.Controls
{
    public class RuleCtrl : FrameworkElement
    {
        /// <summary>
        /// Точек на дюйм по оси x
        /// </summary>
        public const Double DpiX = 96.0;
        /// <summary>
        /// Автоудлинение линеки
        /// </summary>
        public bool AutoSize
        {
            get { return (bool)GetValue(AutoSizeProperty); }
            // The setter's InvalidateVisual runs only for CLR sets; changes made through bindings
            // or SetValue still redraw because of AffectsRender.
            set { SetValue(AutoSizeProperty, value); InvalidateVisual(); }
        }
        /// <summary>
        /// Длина в пиксилях
        /// </summary>
        public double Length
        {
            // With AutoSize on, Length reads the rendered width and ignores the stored value,
            // although the setter still writes the stored value.
            get { if (AutoSize) return ActualWidth; else return (double)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }
        /// <summary>
        /// Масштаб
        /// </summary>
        public int Zoom
        {
            get { return (int)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); InvalidateVisual(); }
        }
        /// <summary>
        /// Расположение красных штрихов
        /// </summary>
        public MarksLocation Mark
        {
            get { return (MarksLocation)GetValue(MarkProperty); }
            set { SetValue(MarkProperty, value); }
        }
        /// <summary>
        /// Цвет отметок
        /// </summary>
        public Brush MarksBrush
        {
            get { return (Brush)GetValue(MarksBrushProperty); }
            set { SetValue(MarksBrushProperty, value); }
        }
        /// <summary>
        /// Сдвиг отсчета
        /// </summary>
        public double CountShift
        {
            get { return (double)GetValue(CountShiftProperty); }
            set { SetValue(CountShiftProperty, value); }
        }
        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public static readonly DependencyProperty AutoSizeProperty =
                                DependencyProperty.Register("AutoSize", typeof(bool), typeof(RuleCtrl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty LengthProperty =
                    DependencyProperty.Register("Length", typeof(double), typeof(RuleCtrl), new FrameworkPropertyMetadata((double)20, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Zoom is a percentage: 100 draws at 1:1, and 200 doubles the base line length and every
        /// tick distance.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
                    DependencyProperty.Register("Zoom", typeof(int), typeof(RuleCtrl), new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MarkProperty =
                    DependencyProperty.Register("Mark", typeof(MarksLocation), typeof(RuleCtrl), new FrameworkPropertyMetadata(MarksLocation.Up, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MarksBrushProperty =
                    DependencyProperty.Register("MarksBrush", typeof(Brush), typeof(RuleCtrl), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CountShiftProperty =
                    DependencyProperty.Register("CountShift", typeof(double), typeof(RuleCtrl), new FrameworkPropertyMetadata(Convert.ToDouble(0), FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Interval widens the major and medium spacing only in the Up layout; for example,
        /// Interval 2 gives major ticks every 20 mm and medium ticks every 10 mm.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
                    DependencyProperty.Register("Interval", typeof(int), typeof(RuleCtrl), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Рисует линейку
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // After the base call, the base line is drawn Length × Zoom / 100 pixels long; for
            // example, Length 500 at Zoom 150 gives 750.
            base.OnRender(drawingContext);
            // Ширина линейки
            if (Mark == MarksLocation.Up)
                drawingContext.DrawLine(new Pen(MarksBrush, 1), new Point(0, 0), new Point((Length * Zoom) / 100 , 0));
            else
                drawingContext.DrawLine(new Pen(MarksBrush, 1), new Point(0, ActualHeight), new Point((Length * Zoom) / 100 , ActualHeight));
            // Шаг
            double interval = DpiX / 25.4;
            // Текущий пиксел
            double curPixel = CountShift;
              // The first tick at CountShift is drawn before the loop, so even a Length of 0 shows
              // one tick.
              DrawLine(curPixel, drawingContext);
                // Выводим деления
            curPixel += interval;
            // The limit is measured from CountShift, so the tick count depends only on Length.
            // Length 100 gives ticks at offsets 0, 3.78, up to about 98.3, which is 27 in all.
            while (curPixel - CountShift < Length)
            {
                DrawLine(curPixel, drawingContext);
                curPixel += interval;
            }
        }
        /// <summary>
        /// Нарисовать линию в линейке
        /// </summary>
        /// <param name="curPixel">Текущая позиция</param>
        /// <param name="drawingContext">Контекст, где рисуем</param>
        private void DrawLine(double curPixel, DrawingContext drawingContext)
        {
            double interval = DpiX / 25.4;
            // The label is the millimetre count of curPixel, e.g. 37.8 px / 3.78 gives "10".
            // Because curPixel starts at CountShift, the shift changes the numbering too. Font
            // size is 30% of ActualHeight.
            FormattedText text = new FormattedText(Math.Truncate(curPixel / interval).ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), ActualHeight * 3 / 10, Brushes.DimGray);
            text.SetFontWeight(FontWeights.Bold);
            text.TextAlignment = TextAlignment.Center;
            Pen pen = new Pen(MarksBrush, 1);
            if (Mark == MarksLocation.Up)
            {
                // A tick is major when the remainder of curPixel by the major spacing is less than
                // one step. Math.Abs handles a negative CountShift. Because positions are
                // CountShift plus whole steps, a non-zero shift changes which ticks count as
                // major.
                if (Math.Abs(curPixel % (Interval * interval * 10)) < interval)
                {
                    // Up layout: the long tick runs from the top to 3/5 of the height and its
                    // label sits against the bottom edge; medium ticks reach 2/5 of the height and
                    // short ticks 1/4.
                    drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, 0), new Point(((curPixel - CountShift) * Zoom) / 100, (ActualHeight * 3) / (5)));
                    drawingContext.DrawText(text, new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight - text.Height));
                }
                else
                    if (Math.Abs(curPixel % (Interval * interval * 5)) < interval) drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, 0), new Point(((curPixel - CountShift) * Zoom) / 100, (ActualHeight * 2) / (5)));
                    else
                        drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, 0), new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight / (4)));
            }
            else
            {
                // The bottom layout ignores Interval, using major ticks every 10 steps and medium
                // ticks every 5. Ticks rise from the bottom edge (long from 2/5 of the height,
                // medium from 3/5, short from 3/4), and labels sit at the top.
                if (Math.Abs(curPixel % (10 * interval)) < interval)
                {
                    drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight * 2 / 5), new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight));
                    drawingContext.DrawText(text, new Point(((curPixel - CountShift) * Zoom) / 100, 0));
                }
                else
                    if (Math.Abs(curPixel % (5 * interval)) < interval) drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight * 3 / (5)), new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight));
                    else
                        drawingContext.DrawLine(pen, new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight * 3 / (4)), new Point(((curPixel - CountShift) * Zoom) / 100, ActualHeight));
            }

        }
    }
}
