/*
 * Identity and parent link that let elements form groups by Guid.
 */
using System;
using System.Windows;

namespace CysaDex.ReportDesigner
{
    public interface IGroupable
    {
        Guid ID { get; }

        Guid ParentID { get; set; }

        bool IsGroup { get; set; }
    }
}
