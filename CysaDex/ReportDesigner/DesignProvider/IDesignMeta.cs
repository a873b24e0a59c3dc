/*
 * Describes one kind of designable element as a set of delegates for creating an instance,
 * serializing and deserializing it, filling its context menu, running a default design action, and
 * applying evaluated results keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CysaDex.ReportDesigner.DesignProvider
{
    public interface IDesignMeta
    {
        string UID { get; }

        Type InstanceType { get; }

        List<ReportParameter> BindDataItems { get; set; }

        Action<UIElement, IDictionary<string, object>> EvalResultAction { get; }

        /// <summary>
        /// The factory receives an optional point, the bound parameters and one extra object, and
        /// returns the new element.
        /// </summary>
        Func<Point?, List<ReportParameter>, object, UIElement> InstanceFactoryFunc { get; }

        Action<ContextMenu, UIElement> ContextMenuProvider { get; }

        Action<UIElement> DefaultDesignAction { get; }

        Func<UIElement, string> Serialize { get; }

        Func<string, UIElement> Deserialize { get; }
    }
}
