/*
 * Collects check results as named items, each with one of four level strings and a detail text. It
 * counts items by level, turns them into CSV for ExportReport and shows them in a modal list
 * window coloured by level. Run fills and shows it, and AppState keeps the last one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DorvoRia.Core
{
    public class CheckItem { public string Name, Level, Detail; }

    /// <summary>检查报告：标题、文档、所在文件夹与检查项</summary>
    public class CheckReport
    {
        /// <summary>
        /// Levels are plain strings compared by value, so Count and the row colours recognise only
        /// these four exact texts.
        /// </summary>
        public const string Pass = "通过", Info = "提示", Warn = "警告", Error = "错误";
        public string Title, DocName, Folder;
        public List<CheckItem> Items = new List<CheckItem>();

        public void Add(string name, string level, string detail)
        {
            Items.Add(new CheckItem { Name = name, Level = level, Detail = detail });
        }

        public int Count(string level) { return Items.Count(i => i.Level == level); }

        /// <summary>CSV（Excel 可打开）：首行标题与文档，其后每个检查项一行</summary>
        public string ToCsv()
        {
            // The first row holds the title and document name, the second the column names, then
            // one row per item. Lines end with CRLF, including the last one.
            var lines = new List<string> { Field(Title) + "," + Field(DocName), "检查项,结果,说明" };
            lines.AddRange(Items.Select(i => Field(i.Name) + "," + Field(i.Level) + "," + Field(i.Detail)));
            return string.Join("\r\n", lines) + "\r\n";
        }

        private static string Field(string s)
        {
            s = s ?? "";
            // A field is quoted only if it contains a comma, quote or line break, and inner quotes
            // are doubled: a"b becomes "a""b". A null field becomes empty.
            return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>报告窗口：一个列表，按结果着色</summary>
        public void Show()
        {
            using (var form = new Form { Text = Title + " - " + DocName, Width = 820, Height = 480, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
                list.Columns.Add("检查项", 150);
                list.Columns.Add("结果", 60);
                list.Columns.Add("说明", 580);
                foreach (var i in Items)
                    list.Items.Add(new ListViewItem(new[] { i.Name, i.Level, i.Detail })
                    {
                        // Info, and any other level, is shown on white.
                        BackColor = i.Level == Error ? Color.MistyRose : i.Level == Warn ? Color.LightYellow : i.Level == Pass ? Color.Honeydew : Color.White
                    });
                form.Controls.Add(list);
                form.ShowDialog();
            }
        }
    }
}
