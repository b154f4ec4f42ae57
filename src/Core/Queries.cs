/*
 * Provides the design-data lookups for circlips, keyways, O-ring grooves and bearing retaining
 * rings, using static tables whose column order is given beside each one. Each command opens the
 * ShowQuery dialog. Its button parses the diameter and calls a lookup with that diameter and the
 * selected drop-down index, and the lookup returns text for the result box. Tables are searched in
 * order with Row. Circlips and bearings need an exact diameter match, keys match by range, and
 * O-ring grooves are calculated for any bore. BearingRing reuses Circlip for both rings.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace DorvoRia.Core
{
    public static partial class Checks
    {
        // GB/T 894 轴用弹性挡圈: d, s, d2, m
        private static readonly double[,] ShaftCirclips =
        {
            { 10, 1.0, 9.6, 1.1 }, { 12, 1.0, 11.5, 1.1 }, { 14, 1.0, 13.4, 1.1 }, { 15, 1.0, 14.3, 1.1 }, { 16, 1.0, 15.2, 1.1 },
            { 17, 1.0, 16.2, 1.1 }, { 18, 1.2, 17.0, 1.3 }, { 20, 1.2, 19.0, 1.3 }, { 22, 1.2, 21.0, 1.3 }, { 25, 1.2, 23.9, 1.3 },
            { 28, 1.5, 26.6, 1.6 }, { 30, 1.5, 28.6, 1.6 }, { 32, 1.5, 30.3, 1.6 }, { 35, 1.5, 33.0, 1.6 }, { 40, 1.75, 37.5, 1.85 },
            { 45, 1.75, 42.5, 1.85 }, { 50, 2.0, 47.0, 2.15 }, { 55, 2.0, 52.0, 2.15 }, { 60, 2.0, 57.0, 2.15 }, { 65, 2.5, 62.0, 2.65 },
            { 70, 2.5, 67.0, 2.65 }, { 75, 2.5, 72.0, 2.65 }, { 80, 2.5, 76.5, 2.65 }, { 85, 3.0, 81.5, 3.15 }, { 90, 3.0, 86.5, 3.15 },
            { 95, 3.0, 91.5, 3.15 }, { 100, 3.0, 96.5, 3.15 },
        };

        // GB/T 893 孔用弹性挡圈: d, s, d2, m
        private static readonly double[,] HoleCirclips =
        {
            { 10, 1.0, 10.4, 1.1 }, { 12, 1.0, 12.5, 1.1 }, { 15, 1.0, 15.7, 1.1 }, { 16, 1.0, 16.8, 1.1 }, { 17, 1.0, 17.8, 1.1 },
            { 18, 1.0, 19.0, 1.1 }, { 20, 1.0, 21.0, 1.1 }, { 22, 1.0, 23.0, 1.1 }, { 25, 1.2, 26.2, 1.3 }, { 28, 1.2, 29.4, 1.3 },
            { 30, 1.2, 31.4, 1.3 }, { 32, 1.2, 33.7, 1.3 }, { 35, 1.5, 37.0, 1.6 }, { 40, 1.75, 42.5, 1.85 }, { 42, 1.75, 44.5, 1.85 },
            { 47, 1.75, 49.5, 1.85 }, { 52, 2.0, 55.0, 2.15 }, { 55, 2.0, 58.0, 2.15 }, { 62, 2.0, 65.0, 2.15 }, { 72, 2.5, 75.0, 2.65 },
            { 80, 2.5, 83.5, 2.65 }, { 85, 3.0, 88.5, 3.15 }, { 90, 3.0, 93.5, 3.15 }, { 100, 3.0, 103.5, 3.15 }, { 110, 4.0, 114.0, 4.15 },
            { 120, 4.0, 124.0, 4.15 }, { 125, 4.0, 129.0, 4.15 }, { 130, 4.0, 134.0, 4.15 }, { 140, 4.0, 144.0, 4.15 },
            { 150, 4.0, 155.0, 4.15 }, { 160, 4.0, 165.0, 4.15 }, { 180, 4.0, 185.0, 4.15 },
        };

        // GB/T 1095 平键: 轴径下限 (不含), 上限 (含), b, h, t1, t2
        private static readonly double[,] Keys =
        {
            { 6, 8, 2, 2, 1.2, 1.0 }, { 8, 10, 3, 3, 1.8, 1.4 }, { 10, 12, 4, 4, 2.5, 1.8 }, { 12, 17, 5, 5, 3.0, 2.3 },
            { 17, 22, 6, 6, 3.5, 2.8 }, { 22, 30, 8, 7, 4.0, 3.3 }, { 30, 38, 10, 8, 5.0, 3.3 }, { 38, 44, 12, 8, 5.0, 3.3 },
            { 44, 50, 14, 9, 5.5, 3.8 }, { 50, 58, 16, 10, 6.0, 4.3 }, { 58, 65, 18, 11, 7.0, 4.4 }, { 65, 75, 20, 12, 7.5, 4.9 },
            { 75, 85, 22, 14, 9.0, 5.4 }, { 85, 95, 25, 14, 9.0, 5.4 }, { 95, 110, 28, 16, 10.0, 6.4 }, { 110, 130, 32, 18, 11.0, 7.4 },
        };

        // GB/T 3452.1 O 形圈截面 d2 与径向静密封沟槽 (无挡圈): 槽深 t, 槽宽 b
        private static readonly double[] OringD2 = { 1.8, 2.65, 3.55, 5.3, 7.0 };
        /// <summary>
        /// OringD2, OringT and OringB are parallel arrays: the same index is one groove size, and
        /// the O-ring drop-down is built from OringD2.
        /// </summary>
        private static readonly double[] OringT = { 1.38, 2.07, 2.74, 4.19, 5.67 };
        private static readonly double[] OringB = { 2.4, 3.6, 4.8, 7.1, 9.5 };

        // 62 系列深沟球轴承: 代号, d, D, r_s, da_min
        private static readonly double[,] Bearings62 =
        {
            { 6200, 10, 30, 0.6, 14 }, { 6201, 12, 32, 0.6, 16 }, { 6202, 15, 35, 0.6, 19 }, { 6203, 17, 40, 0.6, 21 },
            { 6204, 20, 47, 1.0, 25 }, { 6205, 25, 52, 1.0, 30 }, { 6206, 30, 62, 1.0, 35 }, { 6207, 35, 72, 1.1, 42 },
            { 6208, 40, 80, 1.1, 47 }, { 6209, 45, 85, 1.1, 52 }, { 6210, 50, 90, 1.1, 57 }, { 6211, 55, 100, 1.5, 64 },
            { 6212, 60, 110, 1.5, 69 }, { 6213, 65, 120, 1.5, 74 }, { 6214, 70, 125, 1.5, 79 }, { 6215, 75, 130, 1.5, 84 },
            { 6216, 80, 140, 2.0, 90 }, { 6217, 85, 150, 2.0, 95 }, { 6218, 90, 160, 2.0, 100 }, { 6220, 100, 180, 2.1, 112 },
        };

        public static void CirclipQuery()
        {
            ShowQuery("卡簧槽查询", "轴径/孔径 (mm)", new[] { "轴用 (GB/T 894)", "孔用 (GB/T 893)" }, Circlip);
        }

        public static void KeywayQuery() { ShowQuery("键槽查询", "轴径 (mm)", null, (d, choice) => Keyway(d)); }

        public static void OringQuery()
        {
            ShowQuery("O型密封圈查询", "孔径 D (mm)", OringD2.Select(x => "截面 d2 = " + x).ToArray(), Oring);
        }

        public static void BearingRingQuery() { ShowQuery("轴承挡圈查询", "轴承内径 d (mm)", null, (d, choice) => BearingRing(d)); }

        /// <summary>choice 0 = 轴用 GB/T 894, 1 = 孔用 GB/T 893</summary>
        public static string Circlip(double d, int choice)
        {
            double[,] t = choice == 0 ? ShaftCirclips : HoleCirclips;
            // This is exact double equality, so 25 matches a row but 25.5 or 24 does not.
            int i = Row(t, k => t[k, 0] == d);
            if (i < 0) return "表中无 Ø" + d + " 规格";
            // Groove depth is half the gap between d and d2, taken as an absolute value so it
            // works for both tables. Shaft 25 gives (25 − 23.9)/2 = 0.55; hole 25 gives 0.6.
            return string.Format("挡圈 GB/T {0} {1}\r\n厚度 s = {2} mm\r\n槽径 d2 = {3} mm\r\n槽宽 m = {4} mm\r\n槽深 = {5:0.###} mm",
                choice == 0 ? 894 : 893, d, t[i, 1], t[i, 2], t[i, 3], Math.Abs(d - t[i, 2]) / 2);
        }

        public static string Keyway(double d)
        {
            // The lower bound is exclusive and the upper inclusive. d = 30 selects the 22–30 row
            // (8×7, t1 4.0, t2 3.3, giving 26 and 33.3); 30.1 selects 10×8. Diameters of 6 or
            // less, or above 130, find nothing.
            int i = Row(Keys, k => Keys[k, 0] < d && d <= Keys[k, 1]);
            if (i < 0) return "表中无 Ø" + d;
            return string.Format("键 b×h = {0}×{1}\r\n轴槽深 t1 = {2} mm\r\n轮毂槽深 t2 = {3} mm\r\n轴槽底 d − t1 = {4:0.###} mm\r\n毂槽顶 d + t2 = {5:0.###} mm",
                Keys[i, 2], Keys[i, 3], Keys[i, 4], Keys[i, 5], d - Keys[i, 4], d + Keys[i, 5]);
        }

        /// <summary>D 为密封孔径，沟槽开在活塞/轴上 (径向静密封)；choice 为截面 d2 的序号</summary>
        public static string Oring(double bore, int choice)
        {
            // Any positive bore is accepted; nothing is looked up. Bore 50 with choice 1 gives d3
            // = 50 − 2×2.07 = 45.86, compression (2.65 − 2.07)/2.65 = 21.9 %, and d1 ≈ 45.86/1.03
            // = 44.5.
            double d2 = OringD2[choice], t = OringT[choice], d3 = bore - 2 * t;
            return string.Format("沟槽底径 d3 = D − 2t = {0:0.###} mm\r\n槽宽 b = {1} mm\r\n槽深 t = {2} mm\r\n压缩率 = {3:0.#} %\r\n" +
                "O 形圈 d1 × d2 ≈ {4:0.0} × {5} (拉伸约 3 %, 取最接近的 GB/T 3452.1 规格)",
                d3, OringB[choice], t, (d2 - t) / d2 * 100, d3 / 1.03, d2);
        }

        public static string BearingRing(double d)
        {
            // This matches the bore column d. d = 20 gives 6204, outer diameter 47, and shoulder h
            // = (25 − 20)/2 = 2.5. Every row's d is in the shaft circlip table and its D in the
            // hole table.
            int i = Row(Bearings62, k => Bearings62[k, 1] == d);
            if (i < 0) return "表中无内径 " + d + " 的 62 系列轴承";
            double bigD = Bearings62[i, 2];
            return string.Format("轴承 {0} ({1} × {2})\r\n轴肩挡边高度 h = {3:0.###} mm (r_s = {4})\r\n\r\n轴用挡圈:\r\n{5}\r\n\r\n孔用挡圈:\r\n{6}",
                Bearings62[i, 0], d, bigD, (Bearings62[i, 4] - d) / 2, Bearings62[i, 3], Circlip(d, 0), Circlip(bigD, 1));
        }

        private static int Row(double[,] table, Func<int, bool> match)
        {
            // Returns the first matching row, or −1 if none match.
            for (int i = 0; i < table.GetLength(0); i++) if (match(i)) return i;
            return -1;
        }

        /// <summary>查询窗口：直径、可选下拉、查询按钮与结果</summary>
        private static void ShowQuery(string title, string label, string[] choices, Func<double, int, string> lookup)
        {
            using (var form = new Form { Text = title, Width = 480, Height = 380, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var input = new TextBox { Left = 130, Top = 12, Width = 90 };
                var choice = new ComboBox { Left = 230, Top = 12, Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
                var button = new Button { Text = "查询", Left = 380, Top = 10, Width = 70 };
                var result = new TextBox { Left = 12, Top = 48, Width = 440, Height = 280, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
                form.Controls.AddRange(new Control[] { new Label { Text = label, Left = 12, Top = 15, Width = 115 }, input, button, result });
                // Without choices the combo box is never added and its SelectedIndex stays −1. The
                // handler turns that into 0, which the single-argument lookups ignore.
                if (choices != null)
                {
                    choice.Items.AddRange(choices);
                    choice.SelectedIndex = 0;
                    form.Controls.Add(choice);
                }
                button.Click += (s, e) =>
                {
                    double d;
                    // Parsing uses the current culture; zero, negative or non-numeric input only
                    // shows the prompt.
                    result.Text = double.TryParse(input.Text, out d) && d > 0 ? lookup(d, Math.Max(choice.SelectedIndex, 0)) : "请输入有效直径";
                };
                // Pressing Enter runs the query as well as clicking the button.
                form.AcceptButton = button;
                form.ShowDialog();
            }
        }
    }
}
