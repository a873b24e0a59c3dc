/*
 * Holds one process-wide registry of design element providers, keyed by UID. The first read of
 * Instance creates the manager under a lock and fills the registry by scanning already loaded
 * assemblies for IDesignMeta implementations; later reads return the same object.
 * SupportDesignMeta exposes the live dictionary, so all callers share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CysaDex.ReportDesigner.DesignProvider
{
    /// <summary>
    /// 设计元素项的附带信息
    /// </summary>
    public class DesignItemMeta
    {
        /// <summary>
        /// DesignMeta提供器的UID
        /// </summary>
        public string ProviderUID { get; set; }
        /// <summary>
        /// 元素类型
        /// </summary>
        public string MetaType { get; set; }
        /// <summary>
        /// 创建元素实例的参数
        /// </summary>
        public object CreateParam { get; set; }
    }
    /// <summary>
    /// DesignMeta管理器，负责支撑的种类和展示
    /// </summary>
    public class DesignMetaManager
    {
        private static DesignMetaManager m_s_manager = null;
        private static object m_lock = new object();
        private DesignMetaManager() { }

        /// <summary>
        /// 获取管理器示例
        /// </summary>
        public static DesignMetaManager Instance
        {
            get {
                // Creation and Init both run inside the lock, so a concurrent first reader waits
                // until scanning has finished.
                lock (m_lock)
                {
                    if (m_s_manager == null)
                    {
                        m_s_manager = new DesignMetaManager();
                        m_s_manager.Init();
                    }
                }
                return m_s_manager; }
        }

        private Dictionary<string, IDesignMeta> m_designMeta = new Dictionary<string, IDesignMeta>();

        /// <summary>
        /// 获取支持的所有DesignMeta
        /// </summary>
        public Dictionary<string, IDesignMeta> SupportDesignMeta
        {
            get { return m_designMeta; }
        }
        
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            //通过反射寻找当前应用程序域中所有IDesignMeta的实现
            List<System.Reflection.Assembly> toScanAssembly = new List<System.Reflection.Assembly>();
            // 获取当前所在目录的上级目录
            string exePath = System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
            // Only assemblies loaded at this moment are scanned. IsDynamic is tested first because
            // reading Location of a dynamic assembly throws. The path filter is the folder above
            // the base directory. Example: base C:\App\bin\ gives GetParent C:\App\bin, whose
            // Parent C:\App must occur in the assembly's location.
            toScanAssembly.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic && x.Location.Contains(exePath)));
            Dictionary<Type, IDesignMeta> designMetaDic = Utility.GenericTypeScanner.Scan<IDesignMeta>(toScanAssembly);
            if (designMetaDic != null)
            {
                // The scan result keyed by Type is re-keyed by UID, and two providers with the
                // same UID make ToDictionary throw; if the scan returns null the registry stays
                // empty.
                m_designMeta = designMetaDic.Values.ToDictionary(x => x.UID, x => x);
            }
        }
    }
}
