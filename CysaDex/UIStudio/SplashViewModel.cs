using Microsoft.Practices.Prism.Commands;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace UIStudio
{
    /// <summary>
    /// View model for a message dialog: a click stores the chosen MessageBoxResult in Result, then
    /// runs the close callback.
    /// </summary>
    public class SplashViewModel
    {
        /// <summary>
        /// 关闭回调
        /// </summary>
        Action m_closeCallBack = null;

        /// <summary>
        /// 提示窗口标题
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 按钮数据源
        /// </summary>
        List<KeyValuePair<string, MessageBoxResult>> m_buttonSource = null;

        /// <summary>
        /// 要显示的按钮内容
        /// </summary>
        public List<KeyValuePair<string, MessageBoxResult>> ButtonSource
        {
            get
            {
                return m_buttonSource;
            }
            set
            {
                m_buttonSource = value;
            }
        }

        /// <summary>
        /// 命令响应
        /// </summary>
        public static ICommand ManuCommand { get; set; }

        void ManuCmdMethod(object sender)
        {
            try
            {
                MessageBoxResult resultCode;
                // A MessageBoxResult parameter turns into its name through ToString, which
                // TryParse accepts. If parsing fails, Result keeps its previous value (None by
                // default).
                if (Enum.TryParse<MessageBoxResult>(sender.ToString(), out resultCode))
                {
                    Result = resultCode;
                }
                // The callback runs whether or not the parameter parsed, so any button closes the
                // dialog.
                if (m_closeCallBack != null)
                {
                    m_closeCallBack.Invoke();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// button值
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="message">要显示的内容</param>
        /// <param name="closeCallBack">关闭回调</param>
        /// <param name="caption">标题</param>
        /// <param name="showedButtons">要给提示窗口增加的buton</param>
        public SplashViewModel(string message, Action closeCallBack, string caption = null, MessageBoxButton showedButtons = MessageBoxButton.OK)
        {
            m_closeCallBack = closeCallBack;
            // A null or empty caption falls back to the fixed product title.
            if (!String.IsNullOrEmpty(caption))
            {
                Caption = caption;
            }
            else
            {
                Caption = "物联天下 感知世界";
            }
            // Each entry pairs the button text with the result it reports. A value outside the
            // four MessageBoxButton members leaves ButtonSource null.
            switch (showedButtons)
            {
                case MessageBoxButton.OK:
                    ButtonSource = new List<KeyValuePair<string, MessageBoxResult>>()
                {
                    new KeyValuePair<string, MessageBoxResult>("确定",MessageBoxResult.OK)
                };
                    break;
                case MessageBoxButton.YesNo:
                    ButtonSource = new List<KeyValuePair<string, MessageBoxResult>>()
                {
                     new KeyValuePair<string, MessageBoxResult>("是",MessageBoxResult.Yes),
                     new KeyValuePair<string, MessageBoxResult>("否",MessageBoxResult.No)
                };
                    break;
                case MessageBoxButton.OKCancel:
                    ButtonSource = new List<KeyValuePair<string, MessageBoxResult>>()
                {
                    new KeyValuePair<string, MessageBoxResult>("确定",MessageBoxResult.OK),
                    new KeyValuePair<string, MessageBoxResult>("取消",MessageBoxResult.Cancel)
                };
                    break;
                case MessageBoxButton.YesNoCancel:
                    ButtonSource = new List<KeyValuePair<string, MessageBoxResult>>()
                {
                    new KeyValuePair<string, MessageBoxResult>("是",MessageBoxResult.Yes),
                    new KeyValuePair<string, MessageBoxResult>("否",MessageBoxResult.No),
                    new KeyValuePair<string, MessageBoxResult>("取消",MessageBoxResult.Cancel)
                };
                    break;
                default:
                    break;
            }
            Message = message;
            // ManuCommand is static, so each new instance replaces it. Clicks then reach only the
            // most recently constructed view model.
            ManuCommand = new DelegateCommand<object>(this.ManuCmdMethod);
        }
    }
}
