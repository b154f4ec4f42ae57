/*
 * Calls Checks directly with hand-built snapshots and plain numbers, without a host, and covers
 * rule branches, the CSV export and the standard-part look-ups.
 */
using System.Collections.Generic;
using DorvoRia.Core;
using Xunit;
using static DorvoRia.Core.CheckReport;
using static JobTests;

/// <summary>Branches of the rules and look-ups that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void ShaftZoneChangesJustPastEachRangeEdge()
    {
        // Each pair pins a range edge: 18 is still js5 while 18.5 is already k5, and 140 is still
        // m5 while 141 is m6. So each upper bound belongs to the lower range.
        Assert.Equal("js5", Checks.ShaftZone(18));
        Assert.Equal("k5", Checks.ShaftZone(18.5));
        Assert.Equal("k5", Checks.ShaftZone(100));
        Assert.Equal("m5", Checks.ShaftZone(140));
        Assert.Equal("m6", Checks.ShaftZone(141));
    }

    [Fact]
    public void NonContactPartGetsOneGmpRow()
    {
        // A bare ModelInfo gives a part with no material contact, which yields one summary GMP row
        // and no GMP 材料 row; 0 and null mean no picked diameter.
        var s = new DocSnapshot { Model = new ModelInfo(), MaterialName = "Q235", Props = { ["表面处理"] = "发黑" } };
        CheckReport r = Checks.PartRules(s, 0, null);
        Assert.Equal("非物料接触件", Row(r, "物料接触 GMP").Detail);
        Assert.DoesNotContain(r.Items, i => i.Name == "GMP 材料");
        Assert.Equal("发黑", Row(r, "表面处理").Detail);
    }

    [Fact]
    public void CsvQuotesFieldsWithCommasAndQuotes()
    {
        var r = new CheckReport { Title = "零件检查", DocName = "轴.ipt" };
        r.Add("尺寸公差", Warn, "a, \"b\"");
        // Rows end in CRLF and Warn prints as 警告. A field containing a comma or quotes is wrapped
        // in quotes, with each inner quote doubled.
        Assert.Equal("零件检查,轴.ipt\r\n检查项,结果,说明\r\n尺寸公差,警告,\"a, \"\"b\"\"\"\r\n", r.ToCsv());
    }

    [Fact]
    public void FailedInterferenceAnalysisWarnsAndPurchasedPartWithSpecPasses()
    {
        var s = new DocSnapshot { Asm = new AssemblyInfo { TopLevelCount = 1, InterferenceState = 2, InterferenceError = "超时" } };
        s.OpenDocs.Add(new DocInfo { Name = "外购泵.ipt", Props = new Dictionary<string, string> { ["规格"] = "CN-40" } });
        CheckReport r = Checks.AssemblyRules(s);
        Assert.Equal("干涉分析失败: 超时", Row(r, "静态干涉").Detail);
        Assert.Equal(Pass, Row(r, "外购件").Level);
        Assert.Equal("未发现密封件", Row(r, "密封件").Detail);
    }

    [Fact]
    public void BorderRectsReadWithTBelowBAndMissingBorderIsAnError()
    {
        // Here T is smaller than B. The 42 × 29.7 sheet reports as 420×297 mm, so sizes are scaled
        // by ten.
        var inside = new SheetInfo { Name = "A", HasBorder = true, SheetWidth = 42, SheetHeight = 29.7, BorderRect = new RectD { L = 1, T = 1, R = 41, B = 28.7 } };
        inside.ViewRects.Add(new RectD { L = 2, T = 2, R = 20, B = 28 });
        var s = new DocSnapshot { Sheets = { inside, new SheetInfo { Name = "B" } } };
        CheckReport r = Checks.DrawingRules(s);
        Assert.Equal("420×297 mm", Row(r, "A 图框").Detail);
        Assert.Equal("无图框", Row(r, "B 图框").Detail);
        // An empty snapshot still yields an Error as its second row.
        Assert.Equal(Error, Checks.DrawingRules(new DocSnapshot()).Items[1].Level);
    }

    [Fact]
    public void LookupsGiveTheStandardsFigures()
    {
        Assert.Contains("挡圈 GB/T 894 20\r\n厚度 s = 1.2 mm\r\n槽径 d2 = 19 mm\r\n槽宽 m = 1.3 mm\r\n槽深 = 0.5 mm", Checks.Circlip(20, 0));
        Assert.Contains("挡圈 GB/T 893 47\r\n厚度 s = 1.75 mm\r\n槽径 d2 = 49.5 mm\r\n槽宽 m = 1.85 mm\r\n槽深 = 1.25 mm", Checks.Circlip(47, 1));
        // With d = 30: 30 − 4 = 26 and 30 + 3.3 = 33.3.
        Assert.Equal("键 b×h = 8×7\r\n轴槽深 t1 = 4 mm\r\n轮毂槽深 t2 = 3.3 mm\r\n轴槽底 d − t1 = 26 mm\r\n毂槽顶 d + t2 = 33.3 mm", Checks.Keyway(30));
        string oring = Checks.Oring(50, 1);
        // 50 − 2 × 2.07 = 45.86, and the compression is (2.65 − 2.07) / 2.65 ≈ 21.9 %.
        Assert.Contains("沟槽底径 d3 = D − 2t = 45.86 mm\r\n槽宽 b = 3.6 mm\r\n槽深 t = 2.07 mm\r\n压缩率 = 21.9 %", oring);
        Assert.Contains("d1 × d2 ≈ 44.5 × 2.65", oring);
        string bearing = Checks.BearingRing(20);
        Assert.Contains("轴承 6204 (20 × 47)\r\n轴肩挡边高度 h = 2.5 mm (r_s = 1)", bearing);
        // BearingRing(20) embeds the type-0 circlip text for 20 and the type-1 text for the 47 mm
        // outer diameter.
        Assert.Contains(Checks.Circlip(20, 0), bearing);
        Assert.Contains(Checks.Circlip(47, 1), bearing);
        Assert.Equal("表中无 Ø13 规格", Checks.Circlip(13, 0));
    }
}
