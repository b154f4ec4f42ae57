/*
 * Implements the design-check commands, CSV export and the help text. Every check command goes
 * through Run. Run reads the active document from AppState.Host, stops with a message box if the
 * document is the wrong kind, and captures a DocSnapshot. It then passes the snapshot to a rules
 * method, stores the result in AppState.LastReport, writes the error and warning counts to the
 * status bar and opens the report window. The rules methods read only the snapshot and produce one
 * item per rule in a fixed order, after the saved-state item from NewReport. AppState.Host must be
 * set before any command runs. ExportReport works only after a check has stored a report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using static DorvoRia.Core.CheckReport;

namespace DorvoRia.Core
{
    /// <summary>功能区命令：设计检查、导出报告、使用说明与设计数据查询</summary>
    public static partial class Checks
    {
        public static void PartCheck()
        {
            // The face pick runs inside the rules lambda, so it happens only after Run has
            // accepted the document. If the host returns 0, the user types a diameter instead.
            // Empty or non-numeric input leaves d at 0, and PartRules then skips the fit rule.
            Run("Part", "零件检查", "请先打开零件文档", s =>
            {
                string face;
                double d = AppState.Host.PickCylinderDiameterMM(out face);
                // Only an exact 0 triggers manual input. A negative or NaN value from the host
                // goes straight to PartRules, whose !(d > 0) test treats it as unspecified.
                if (d == 0) double.TryParse(Interaction.InputBox("请输入配合直径 (mm)", "手动输入直径", ""), out d);
                return PartRules(s, d, face);
            });
        }

        public static void AssemblyCheck() { Run("Assembly", "装配检查", "请先打开装配文档", AssemblyRules); }

        public static void DrawingCheck() { Run("Drawing", "工程图检查", "请先打开工程图", DrawingRules); }

        /// <summary>取当前文档 → 快照 → 规则 → 保存报告、状态栏计数、报告窗口</summary>
        private static void Run(string kind, string title, string openFirst, Func<DocSnapshot, CheckReport> rules)
        {
            ICadHost host = AppState.Host;
            object doc = host.GetActiveDocument();
            // GetDocType must return exactly "Part", "Assembly" or "Drawing", compared
            // case-sensitively. On a mismatch LastReport keeps its previous value.
            if (doc == null || host.GetDocType(doc) != kind) { MessageBox.Show(openFirst, title); return; }
            // The snapshot is taken once, so the rules see the document as it was at capture time.
            CheckReport report = rules(host.Capture(doc));
            // The report is stored before the modal window opens, so Export can write it after the
            // window closes. Each successful run replaces it.
            AppState.LastReport = report;
            // Only Error and Warn items are counted; Pass and Info items are not.
            host.SetStatusText(string.Format("{0}: 错误 {1} 项, 警告 {2} 项", title, report.Count(Error), report.Count(Warn)));
            // Show blocks in ShowDialog, so Run returns only when the report window is closed.
            report.Show();
        }

        private static CheckReport NewReport(string title, DocSnapshot s)
        {
            var r = new CheckReport { Title = title, DocName = s.DisplayName, Folder = s.Folder };
            // This is the first item of every report; unsaved changes give a warning, not an
            // error.
            r.Add("文档状态", s.Dirty ? Warn : Pass, s.Dirty ? "有未保存的修改" : "已保存");
            return r;
        }

        public static CheckReport PartRules(DocSnapshot s, double fitDiameter, string faceName)
        {
            var r = NewReport("零件检查", s);
            ModelInfo m = s.Model;
            // With no dimensions the tolerance sub-rule is skipped entirely. The counts are listed
            // only when there is at least one dimension.
            if (m.DimCount == 0) r.Add("标注统计", Error, "无三维尺寸标注");
            else
            {
                r.Add("标注统计", Info, string.Format("尺寸 {0}, 公差 {1}, 形位公差 {2}, 粗糙度 {3}, 基准 {4}, 螺纹注释 {5}",
                    m.DimCount, m.TolCount, m.FcfCount, m.TexCount, m.DatumCount, m.ThreadNoteCount));
                // An unreadable tolerance takes precedence over a zero count. For example,
                // TolCount 3 and DimCount 10 gives Pass "3/10".
                if (!m.TolReadable) r.Add("尺寸公差", Warn, "部分公差无法读取");
                else if (m.TolCount == 0) r.Add("尺寸公差", Warn, "尺寸均无公差");
                else r.Add("尺寸公差", Pass, m.TolCount + "/" + m.DimCount);
            }

            // The negated comparison also catches NaN. For example, d = 25 on face "F1" with
            // tolerances present gives Info "Ø25 (F1): 轴 k5 / 孔 H7". With no tolerances at all the
            // level becomes Warn and a note is appended.
            if (!(fitDiameter > 0)) r.Add("公差配合", Info, "未指定配合直径, 跳过");
            else r.Add("公差配合", m.TolCount == 0 ? Warn : Info, string.Format("Ø{0:0.###} ({1}): 轴 {2} / 孔 H7{3}",
                fitDiameter, faceName, ShaftZone(fitDiameter), m.TolCount == 0 ? ", 零件尺寸无公差, 配合无法标注" : ""));

            // A feature control frame without any datum is an Error, but having no feature control
            // frames is only a Warn.
            if (m.FcfCount == 0) r.Add("形位公差", Warn, "无形位公差");
            else if (m.DatumCount == 0) r.Add("形位公差", Error, "有形位公差但无基准");
            else r.Add("形位公差", Pass, "形位公差 " + m.FcfCount + ", 基准 " + m.DatumCount);

            if (m.TexCount == 0) r.Add("粗糙度", Warn, "无表面粗糙度");
            else r.Add("粗糙度", Pass, m.FirstTexText);

            // Only the counts are compared, not which feature each note belongs to. More notes
            // than features also passes.
            if (m.ThreadFeatureCount == 0) r.Add("螺纹孔", Pass, "无螺纹特征");
            else if (m.ThreadNoteCount < m.ThreadFeatureCount)
                r.Add("螺纹孔", Warn, string.Format("螺纹特征 {0} 个 ({1}), 螺纹注释仅 {2} 个", m.ThreadFeatureCount, m.ThreadDesignation, m.ThreadNoteCount));
            else r.Add("螺纹孔", Pass, "螺纹特征 " + m.ThreadFeatureCount + " 个均有注释");

            // This is computed for every part, because the surface-finish rule below uses it even
            // for parts that do not touch the product.
            bool stainless = IsStainless(s.MaterialName);
            // A part counts as a contact part only when one of the two properties is exactly "是".
            if (!IsContact(s.Props)) r.Add("物料接触 GMP", Info, "非物料接触件");
            else
            {
                r.Add("GMP 材料", stainless ? Pass : Error, stainless ? s.MaterialName : "物料接触件材料非不锈钢: " + s.MaterialName);
                // This takes the first number in the first roughness text and parses it with the
                // invariant culture. "Ra 0.8" passes; "Ra 1.6", or text without a number, warns.
                Match ra = Regex.Match(m.FirstTexText ?? "", @"\d+(\.\d+)?");
                if (ra.Success && double.Parse(ra.Value, CultureInfo.InvariantCulture) <= 0.8) r.Add("GMP 粗糙度", Pass, "Ra " + ra.Value);
                else r.Add("GMP 粗糙度", Warn, (ra.Success ? "Ra " + ra.Value : "未标注 Ra") + ", 物料接触面应 ≤ Ra 0.8");
                // If no fillet radius was read, the rule passes as "无圆角". A readable radius below
                // 3 mm warns: R1.5 warns, R3 passes.
                if (m.MinFilletReadable && m.MinFilletRadiusMM < 3)
                    r.Add("GMP 圆角", Warn, "内圆角 R" + m.MinFilletRadiusMM.ToString("0.##") + " 小于 R3 不易清洁");
                else r.Add("GMP 圆角", Pass, m.MinFilletReadable ? "最小圆角 R" + m.MinFilletRadiusMM.ToString("0.##") : "无圆角");
            }

            // A filled-in finish property always passes. Without one, only stainless material
            // passes.
            string finish = AppState.GetProp(s.Props, new[] { "表面处理" });
            if (finish != "") r.Add("表面处理", Pass, finish);
            else if (stainless) r.Add("表面处理", Pass, "不锈钢无需表面处理");
            else r.Add("表面处理", Warn, "未填写表面处理 (" + (string.IsNullOrEmpty(s.MaterialName) ? "未指定材料" : s.MaterialName) + ")");
            return r;
        }

        /// <summary>GB/T 275 轴公差带：内圈旋转、正常负荷、向心球轴承；孔 H7</summary>
        public static string ShaftZone(double d)
        {
            // Each upper bound is inclusive: 18 gives js5, 18.5 and 100 give k5, 120 gives m5, 150
            // gives m6. PartRules calls this only for positive diameters.
            return d <= 18 ? "js5" : d <= 100 ? "k5" : d <= 140 ? "m5" : "m6";
        }

        public static CheckReport AssemblyRules(DocSnapshot s)
        {
            var r = NewReport("装配检查", s);
            AssemblyInfo a = s.Asm;
            // The total is the length of OccurrenceNames as the host filled it, shown beside
            // TopLevelCount.
            List<string> names = a.OccurrenceNames;
            if (a.TopLevelCount == 0) r.Add("结构", Error, "空装配");
            else r.Add("结构", Info, "顶层 " + a.TopLevelCount + " / 全部 " + names.Count);

            // Contact and material are judged from the open documents' properties and materials,
            // not from occurrence names.
            var contact = s.OpenDocs.Where(p => IsContact(p.Props)).ToList();
            var notStainless = contact.Where(p => !IsStainless(p.Material)).Select(p => p.Name + "(" + p.Material + ")").ToList();
            if (contact.Count == 0) r.Add("GMP 材料合规", Info, "无物料接触零件");
            else if (notStainless.Count > 0) r.Add("GMP 材料合规", Error, "物料接触件非不锈钢: " + Join(notStainless));
            else r.Add("GMP 材料合规", Pass, contact.Count + " 个物料接触件均为不锈钢");

            // Keywords match as case-insensitive substrings of occurrence names. Matching removes
            // exact duplicate names, so identically named occurrences count once.
            string[] sealWords = { "密封", "O型圈", "O形圈", "垫片", "Seal", "O-Ring" };
            var seals = Matching(names, sealWords);
            if (seals.Count == 0) r.Add("密封件", Warn, "未发现密封件");
            else r.Add("密封件", Pass, seals.Count + " 个: " + Join(seals));
            // This looks at open documents whose names match the seal keywords. It adds an item
            // only when one has a material outside the listed elastomers, so the number of report
            // items can vary.
            var badSeals = s.OpenDocs.Where(p => Has(p.Name, sealWords) && !Has(p.Material, "EPDM", "FKM", "氟橡胶", "硅橡胶", "Silicone", "PTFE", "四氟"))
                .Select(p => p.Name + "(" + p.Material + ")").ToList();
            if (badSeals.Count > 0) r.Add("密封件材料", Warn, "非 EPDM/FKM/硅橡胶/PTFE: " + Join(badSeals));

            var fasteners = Matching(names, "螺栓", "螺钉", "螺母", "Bolt", "Screw", "Nut");
            if (fasteners.Count > 0) r.Add("清洁性", Info, fasteners.Count + " 个紧固件，外露螺纹不易清洁，确认不在物料接触区");
            else r.Add("清洁性", Pass, "无外露紧固件");

            // When there are no contact parts the list is empty, and this still reports Pass.
            var noTexture = contact.Where(p => p.TexCount == 0).Select(p => p.Name).ToList();
            if (noTexture.Count > 0) r.Add("粗糙度", Warn, "物料接触件无表面粗糙度: " + Join(noTexture));
            else r.Add("粗糙度", Pass, "物料接触件均有表面粗糙度");

            // Read as follows: 1 means interferences were found and each pair is listed with its
            // volume; 2 means the analysis failed; any other value passes.
            if (a.InterferenceState == 1)
                r.Add("静态干涉", Error, a.Interferences.Count + " 对干涉: " +
                    Join(a.Interferences.Select(p => p.Name1 + " ↔ " + p.Name2 + " (" + p.VolumeCM3.ToString("0.###") + " cm³)")));
            else if (a.InterferenceState == 2) r.Add("静态干涉", Warn, "干涉分析失败: " + a.InterferenceError);
            else r.Add("静态干涉", Pass, "无干涉");

            // A part counts as bought-in if it has a Vendor or 供应商 property, or its name contains
            // 外购. Its model number is then looked for under Stock Number, 型号 or 规格.
            var bought = s.OpenDocs.Where(p => AppState.GetProp(p.Props, new[] { "Vendor", "供应商" }) != "" || Has(p.Name, "外购")).ToList();
            var noModel = bought.Where(p => AppState.GetProp(p.Props, new[] { "Stock Number", "型号", "规格" }) == "").Select(p => p.Name).ToList();
            if (bought.Count == 0) r.Add("外购件", Info, "无外购件");
            else if (noModel.Count > 0) r.Add("外购件", Warn, "外购件缺少型号: " + Join(noModel));
            else r.Add("外购件", Pass, bought.Count + " 个外购件均有型号");

            // Siemens parts are recognised only by the occurrence name containing 西门子 or Siemens,
            // not by any property.
            var electric = Matching(names, "电机", "电气", "传感器", "变频器", "PLC", "Motor", "Sensor");
            var notSiemens = electric.Where(n => !Has(n, "西门子", "Siemens")).ToList();
            if (electric.Count == 0) r.Add("电气/西门子", Info, "无电气元件");
            else if (notSiemens.Count > 0) r.Add("电气/西门子", Warn, "非西门子电气件: " + Join(notSiemens));
            else r.Add("电气/西门子", Pass, electric.Count + " 个电气件均为西门子");

            // This rule is always Info. A name with "Motor" appears in both this list and the
            // electrical list.
            var power = Matching(names, "电机", "减速机", "气缸", "马达", "Motor", "Gear");
            r.Add("动力系统", Info, power.Count > 0 ? Join(power) : "无动力元件");
            return r;
        }

        /// <summary>技术要求中应有的 spec 关键词</summary>
        private static readonly string[] SpecKeywords = { "GB/T1804", "GB/T1184", "去毛刺", "表面处理" };

        /// <summary>
        /// Every item is prefixed with the sheet name and a space, so the items of one sheet can be
        /// told apart. With no sheets, only the saved-state item and one Error are produced.
        /// </summary>
        public static CheckReport DrawingRules(DocSnapshot s)
        {
            var r = NewReport("工程图检查", s);
            if (s.Sheets.Count == 0) r.Add("图纸", Error, "无图纸");
            foreach (SheetInfo sh in s.Sheets)
            {
                string n = sh.Name + " ";
                if (!sh.HasBorder) r.Add(n + "图框", Error, "无图框");
                else
                {
                    // RectD: T 为较小的 Y，B 为较大的 Y
                    RectD b = sh.BorderRect;
                    // T is the smaller Y, so a rectangle is outside if any of its edges crosses
                    // the border; touching an edge counts as inside. Views, feature control frames
                    // and roughness symbols are counted together.
                    int outside = sh.ViewRects.Concat(sh.FcfRects).Concat(sh.TexRects).Count(x => x.L < b.L || x.R > b.R || x.T < b.T || x.B > b.B);
                    // The ×10 with a "mm" label means sheet sizes are expected in centimetres;
                    // 29.7 × 21 shows as "297×210 mm".
                    if (outside > 0) r.Add(n + "图框", Warn, outside + " 个视图/标注超出图框");
                    else r.Add(n + "图框", Pass, (sh.SheetWidth * 10).ToString("0") + "×" + (sh.SheetHeight * 10).ToString("0") + " mm");
                }

                if (!sh.HasTitleBlock) r.Add(n + "标题栏", Error, "无标题栏");
                else
                {
                    var missing = new List<string>();
                    // These are the document's properties, not the text in the title block. The
                    // English key is tried first, then the Chinese field name, and the Chinese
                    // name is reported if both are empty. Since s.Props is shared, every sheet
                    // gets the same result.
                    Action<string, string> need = (field, key) => { if (AppState.GetProp(s.Props, new[] { key, field }) == "") missing.Add(field); };
                    need("图号", "Part Number");
                    need("名称", "Title");
                    need("设计", "Designer");
                    if (missing.Count > 0) r.Add(n + "标题栏", Warn, "标题栏缺少: " + Join(missing));
                    else r.Add(n + "标题栏", Pass, sh.TitleBlockName);
                }

                // A sheet with no views is reported as such before any update state is checked.
                if (sh.ViewCount == 0) r.Add(n + "视图更新", Error, "无视图");
                else if (sh.UpdateNeeded > 0) r.Add(n + "视图更新", Error, sh.UpdateNeeded + " 个视图需要更新");
                else r.Add(n + "视图更新", Pass, sh.ViewCount + " 个视图 (剖视 " + sh.SectionCount + ")");

                // Order matters here: an unresolved "?" value is an Error even when toleranced
                // dimensions exist. "No tolerances" is only a Warn.
                if (sh.DimCount == 0) r.Add(n + "尺寸公差", Error, "无尺寸");
                else if (sh.DimQuestionCount > 0) r.Add(n + "尺寸公差", Error, sh.DimQuestionCount + " 个尺寸含未解析值 \"?\"");
                else if (sh.DimTolCount == 0) r.Add(n + "尺寸公差", Warn, "无带公差尺寸");
                else r.Add(n + "尺寸公差", Pass, sh.DimTolCount + "/" + sh.DimCount);

                r.Add(n + "标注统计", Info, string.Format("形位公差 {0}, 粗糙度 {1}, 中心线 {2}, 序号 {3}",
                    sh.FcfCount, sh.TexCount, sh.CenterlineCount, sh.BalloonCount));

                // All notes are joined and ASCII spaces removed, so "GB/T 1804" matches the
                // keyword "GB/T1804". The matching is ordinal and case-sensitive. A missing 技术要求
                // heading is an Error whatever keywords are present.
                string notes = string.Join("", sh.NotesTexts).Replace(" ", "");
                var lacking = SpecKeywords.Where(k => !notes.Contains(k)).ToList();
                if (!notes.Contains("技术要求")) r.Add(n + "技术要求", Error, "无技术要求");
                else if (lacking.Count > 0) r.Add(n + "技术要求", Warn, "技术要求缺少: " + Join(lacking));
                else r.Add(n + "技术要求", Pass, "spec 关键词齐全");
            }
            return r;
        }

        private static bool IsContact(Dictionary<string, string> props)
        {
            // Only the exact value "是" counts; the first non-empty value of the two keys is used.
            return AppState.GetProp(props, new[] { "物料接触", "接触物料" }) == "是";
        }

        private static bool IsStainless(string material) { return Has(material, "304", "316", "不锈钢", "Stainless"); }

        private static bool Has(string text, params string[] words)
        {
            // A null text is treated as empty, so a null material is never stainless. The words
            // match as case-insensitive substrings anywhere in the text.
            return words.Any(w => (text ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static List<string> Matching(List<string> names, params string[] words)
        {
            // Distinct compares names exactly, so only identical strings collapse into one.
            return names.Where(n => Has(n, words)).Distinct().ToList();
        }

        private static string Join(IEnumerable<string> items) { return string.Join("、", items); }

        public static void ExportReport()
        {
            CheckReport r = AppState.LastReport;
            if (r == null) { MessageBox.Show("请先运行检查", "导出报告"); return; }
            // Folder is joined by plain concatenation, so the host must give it with a trailing
            // separator. An empty folder falls back to My Documents.
            string name = Path.GetFileNameWithoutExtension(r.DocName) + "_检查报告.csv";
            string path = string.IsNullOrEmpty(r.Folder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name) : r.Folder + name;
            // The UTF-8 byte order mark lets Excel read the Chinese text correctly. An existing
            // file of the same name is overwritten.
            File.WriteAllText(path, r.ToCsv(), new UTF8Encoding(true));
            MessageBox.Show("报告已导出: " + path, "导出报告");
        }

        public static void Help()
        {
            MessageBox.Show(
                "设计检查\n" +
                "· 零件检查：标注统计、尺寸公差、公差配合(GB/T 275)、形位公差、粗糙度、螺纹孔、物料接触 GMP、表面处理\n" +
                "· 装配检查：GMP 材料合规、密封件、清洁性、粗糙度、静态干涉、外购件、电气/西门子、动力系统\n" +
                "· 工程图检查：图框、标题栏、视图更新、尺寸公差、标注统计、spec 技术要求关键词齐全性\n" +
                "· 导出报告：把最近一次检查导出为 CSV (Excel 可打开)\n\n" +
                "设计数据查询\n" +
                "· 卡簧槽查询：轴用/孔用弹性挡圈 (GB/T 894/893) 型号、槽径、槽宽、槽深\n" +
                "· 键槽查询：平键 (GB/T 1095) b×h、轴槽深、轮毂槽深\n" +
                "· O型密封圈查询：圈规格、沟槽尺寸、压缩量 (GB/T 3452.1)\n" +
                "· 轴承挡圈查询：挡圈规格、挡边高度、安装槽尺寸\n\n" +
                "步骤：1. 打开零件、装配或工程图  2. 点击对应检查  3. 查看报告  4. 导出报告",
                "使用说明");
        }
    }
}
