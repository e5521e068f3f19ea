/*
 * Shows log messages raised by Logger in a rich text box, one bold coloured paragraph per message.
 * LogMessageEventHandler compares each message's level with the configured LogLevel, DisplayLogs
 * moves the call onto the UI thread and picks the colour, and AppendTextColorful adds the
 * paragraph. RichCount keeps the box from growing past about a hundred entries by clearing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WinFormMessBox = System.Windows.Forms.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using AlleRel.Common.Log;
using AlleRel.Common.Log.Eargs;

namespace AlleRel.Views.Panels
{
    /// <summary>
    /// PanelMainLogger.xaml 的交互逻辑
    /// </summary>
    public partial class PanelMainLogger : UserControl
    {

        const int LOG_FONT_SIZE = 12;
        /// <summary>
        /// Counts paragraphs appended since the last automatic clear. Trace: messages 1 to 100
        /// raise it to 100; message 101 is appended, the check finds 100, the box is cleared,
        /// including that message, and the count becomes 1; the next clear comes at message 201.
        /// </summary>
        int RichCount = 0;
        private delegate void DelDisplayLogs(String key, String msg);
        private DelDisplayLogs dLogs = null;
        public PanelMainLogger()
        {
            InitializeComponent();
            dLogs = new DelDisplayLogs(DisplayLogs);

            Logger.Instance.OnLogMessageEvent += LogMessageEventHandler;
        }

        private void ClearLogText_Click_1(object sender, RoutedEventArgs e)
        {
            ClsDefaultRtBox();
        }


        /// <summary>
        /// Higher LogLevel shows more: LogLevel 3 shows Debug, Warn, Error and Fatal but not Info.
        /// Fatal is always shown and a key not listed is never shown.
        /// </summary>
        private void LogMessageEventHandler(object sender, EargsLogMessage args)
        {
            String key = args.Key;
            String message = args.Message;

            bool log = false;
            switch (key)
            {
                case "Info":
                    if (RenbeviaParams.Instance.LogLevel >= 4)
                    {
                        log = true;
                    }
                    break;
                case "Debug":
                    if (RenbeviaParams.Instance.LogLevel >= 3)
                    {
                        log = true;
                    }
                    break;
                case "Warn":
                    if (RenbeviaParams.Instance.LogLevel >= 2)
                    {
                        log = true;
                    }
                    break;
                case "Error":
                    if (RenbeviaParams.Instance.LogLevel >= 1)
                    {
                        log = true;
                    }
                    break;
                case "Fatal":
                    log = true;
                    break;
            }

            if (log)
            {
                DisplayLogs(key, message);
            }
        }

        private void DisplayLogs(String key, String msg)
        {
            if (!this.CheckAccess())
            {
                try
                {
                    // Re-enters DisplayLogs on the UI thread with the same arguments; a failure
                    // while invoking goes to the console, not to Logger.
                    this.Dispatcher.Invoke(dLogs, key, msg);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("输出日志时捕获未知异常：【" + e.Message + "】");
                }
            }
            else
            {
                try
                {
                    // Null or empty messages are dropped without adding a paragraph or counting
                    // toward RichCount.
                    if (msg == null || msg.Equals(""))
                    {
                        return;
                    }

                    // Removes only CRLF pairs so a message stays on one line; a lone LF is kept.
                    String message = msg.Replace("\r\n", "");

                    // Navy stays the colour for any key the switch does not list.
                    SolidColorBrush color = Brushes.Navy;
                    switch (key)
                    {
                        case "Info":
                            color = Brushes.Navy;
                            break;
                        case "Debug":
                            color = Brushes.OrangeRed;
                            break;
                        case "Warn":
                            color = Brushes.YellowGreen;
                            break;
                        case "Error":
                            color = Brushes.Firebrick;
                            break;
                        case "Fatal":
                            color = Brushes.DarkRed;
                            break;
                    }

                    AppendTextColorful(message, color);

                    if (RichCount >= 100)
                    {
                        RichTxtLogMessage.Document.Blocks.Clear();
                        RichCount = 0;
                    }
                    RichCount++;
                }
                catch (Exception e)
                {
                    Logger.LogError("AddColorLogMessage", "【MainLog】： Catch an exception : " + e.Message);
                }
            }
        }

        private void AppendTextColorful(string text, SolidColorBrush brush, bool addNewLine = true)
        {
            Run run = new Run(text) { Foreground = brush, FontSize = LOG_FONT_SIZE, FontWeight = FontWeights.Bold };
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(run);
            // Each message gets its own paragraph, so it starts on a new line.
            RichTxtLogMessage.Document.Blocks.Add(paragraph);
            // Keeps the newest message in view after every append.
            RichTxtLogMessage.ScrollToEnd();
        }

        private void ClsDefaultRtBox()
        {
            // RichCount is not reset here, so the next automatic clear still counts from the
            // previous one.
            RichTxtLogMessage.Document.Blocks.Clear();

        }
    }
}
