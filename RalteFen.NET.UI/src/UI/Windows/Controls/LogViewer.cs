/*
 * Lists the log records in the control's XML log as time-stamped lines, filtered by the selected
 * level. The combo box index is the level. Choosing a level, pressing Refresh or setting Control
 * rebuilds the list through Update, which reads the log afresh each time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using BeldeVia.Training;

namespace BeldeVia.UI.Windows.Controls
{
    /// <summary>
    /// The library's log messages: all of them (Level 0) or those of one level (1: warnings, 2: debug).
    /// </summary>
    public class LogViewer : DockPanel
    {
        private readonly ComboBox levels = new ComboBox { ItemsSource = new[] { "All", "Warnings", "Debug" }, Margin = new Thickness(2) };
        private readonly ListBox records = new ListBox();
        private IControl control;

        public LogViewer()
        {
            var bar = new DockPanel();
            var refresh = new Button { Content = "Refresh", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
            refresh.Click += (o, a) => Update();
            SetDock(refresh, Dock.Right);
            bar.Children.Add(refresh);
            bar.Children.Add(levels);
            SetDock(bar, Dock.Top);
            Children.Add(bar);
            Children.Add(records);
            // The index is set before SelectionChanged is hooked, so construction triggers no
            // Update.
            levels.SelectedIndex = 0;
            levels.SelectionChanged += (o, a) => Update();
        }

        public IControl Control
        {
            get { return control; }
            set
            {
                control = value;
                Update();
            }
        }

        public int Level
        {
            get { return levels.SelectedIndex; }
            set { levels.SelectedIndex = value; }
        }

        private void Update()
        {
            // Without a control, the list keeps whatever it showed before.
            if (control == null)
            {
                return;
            }
            var log = control.LogMessages;
            var start = DateTime.Parse(log.DocumentElement.GetAttribute("start"), CultureInfo.InvariantCulture);
            // Level 0 keeps every rec element. Any other level needs the level attribute to match
            // the index as invariant text, so 1 keeps level="1".
            records.ItemsSource = log.SelectNodes("//rec").Cast<XmlElement>()
                .Where(r => Level == 0 || r.GetAttribute("level") == Level.ToString(CultureInfo.InvariantCulture))
                .Select(r =>
                {
                    // Each time is hours:minutes:seconds after the log's start attribute: a start
                    // of 08:00:00 plus "1:02:03" shows 09:02:03 in the current culture's long time
                    // format.
                    var time = r.GetAttribute("time").Split(':').Select(int.Parse).ToArray();
                    return $"{start + new TimeSpan(time[0], time[1], time[2]):T}  {r.InnerText}";
                }).ToList();
        }
    }
}
