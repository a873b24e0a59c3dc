namespace CysaDex.ReportDesigner
{
    public static class DPIHelper {
        const double DpiX = 96;
        /// <summary>
        /// 一个毫米在对应dpi下的宽度
        /// </summary>
        public const double MillimeterDpiWidth = 1 / 25.4 * DpiX;

        /// <summary>
        /// One millimetre is 96 / 25.4 ≈ 3.78 device-independent units, so a 240 mm width gives
        /// about 907.1.
        /// </summary>
        public static double MillimeterToDpi(double mm)
        {
            return mm / 25.4 * DpiX;
        }

        public static double DpiToMillimeter(double dpi)
        {
            return (dpi / DpiX) * 25.4f;
        }

    }
}
