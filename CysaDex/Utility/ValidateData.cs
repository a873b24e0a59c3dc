/*
 * Checks text input: whether it is blank, and whether it reads as an integer, a decimal number, or
 * a year-month-day date with an optional time.
 */
using System;
using System.Text.RegularExpressions;

namespace CysaDex.Utility
{
    /// <summary>
    /// 数据校验
    /// </summary>
    public static class ValidateData
    {
        /// <summary>
        /// 是否为空（null、空串或只有空白）
        /// </summary>
        public static bool IsNULL(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 按类型校验：int 整数，real 实数，datetime 日期时间；其它类型不通过
        /// </summary>
        public static bool ValRex(string value, string type)
        {
            switch (type)
            {
                case "int":
                    return Regex.IsMatch(value ?? "", @"^[+-]?\d+$");
                case "real":
                    // This accepts "5.", ".5" and "-3", but not an exponent or a thousands
                    // separator.
                    return Regex.IsMatch(value ?? "", @"^[+-]?(\d+(\.\d*)?|\.\d+)$");
                case "datetime":
                    // The pattern only fixes the shape, so a 30th of February matches it. TryParse
                    // then rejects that day, so the value fails.
                    return Regex.IsMatch(value ?? "", @"^\d{4}[-/]\d{1,2}[-/]\d{1,2}( \d{1,2}:\d{1,2}(:\d{1,2})?)?$") && DateTime.TryParse(value, out _);
                default:
                    return false;
            }
        }
    }
}
