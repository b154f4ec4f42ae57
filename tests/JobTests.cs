using System;
using System.IO;
using System.Linq;
using DorvoRia.Core;
using DorvoRia.InventorLink;
using Inventor;
using Xunit;
using static DorvoRia.Core.CheckReport;

/// <summary>Each job as the example host joins it: documents opened, the add-in activated, AppState.Host used.</summary>
public class JobTests
{
    /// <summary>
    /// Example files are looked for four folders above the test binary's directory. When any files
    /// are given, the document at index 1 becomes active, and the tests treat that as the first
    /// file named.
    /// </summary>
    private static Inventor.Application Open(params string[] files)
    {
        var app = new Inventor.Application();
        foreach (string f in files) app.Documents.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example", f));
        if (files.Length > 0) app.ActiveDocument = app.Documents[1];
        return app;
    }

    private static AddInServer Activate(Inventor.Application app)
    {
        var addIn = new AddInServer();
        // The true argument is Inventor's first-time flag.
        addIn.Activate(new ApplicationAddInSite { Application = app, Parent = new ApplicationAddIn { ClientId = "{D422E0BF-02D0-4DAE-958A-7BBA80B718E9}" } }, true);
        return addIn;
    }

    private static ICadHost Start(params string[] files)
    {
        Activate(Open(files));
        return AppState.Host;
    }

    /// <summary>The part check as PartCheck runs it, with the stand-in's pick in place of the user's.</summary>
    private static CheckReport PartReport(string file)
    {
        ICadHost host = Start(file);
        string face;
        double d = host.PickCylinderDiameterMM(out face);
        return Checks.PartRules(host.Capture(host.GetActiveDocument()), d, face);
    }

    /// <summary>
    /// Single throws when a row is missing or appears twice, so every lookup also asserts that the
    /// row exists exactly once.
    /// </summary>
    internal static CheckItem Row(CheckReport r, string name) { return r.Items.Single(i => i.Name == name); }

    [Fact]
    public void RibbonTabCarriesNineButtonsOnEveryRibbonOnceUntilDeactivate()
    {
        var app = Open();
        AddInServer addIn = Activate(app);
        // A second activation, not flagged as the first time, must still leave one tab per ribbon,
        // with the two panels and nine distinct commands.
        addIn.Activate(new ApplicationAddInSite { Application = app, Parent = new ApplicationAddIn() }, false);
        foreach (Ribbon ribbon in app.UserInterfaceManager.Ribbons)
        {
            RibbonTab tab = Assert.Single(ribbon.RibbonTabs);
            Assert.Equal(new[] { AddInServer.PanelId, AddInServer.PanelQueryId }, tab.RibbonPanels.Select(p => p.InternalName));
            Assert.Equal(9, tab.RibbonPanels.SelectMany(p => p.CommandControls).Select(d => d.InternalName).Distinct().Count());
        }
        addIn.Deactivate();
        Assert.All(app.UserInterfaceManager.Ribbons, r => Assert.Empty(r.RibbonTabs));
    }

    [Fact]
    public void PartCheckReportsFitFromPickedCylinderAndWhatThePartLacks()
    {
        CheckReport r = PartReport("part.json");
        Assert.Equal("Ø25 (轴承位): 轴 k5 / 孔 H7", Row(r, "公差配合").Detail);
        Assert.Equal("1/3", Row(r, "尺寸公差").Detail);
        Assert.Equal(Error, Row(r, "形位公差").Level);
        Assert.Equal("螺纹特征 1 个 (M10x1.5), 螺纹注释仅 0 个", Row(r, "螺纹孔").Detail);
        Assert.Equal(Pass, Row(r, "GMP 材料").Level);
        Assert.Equal(Warn, Row(r, "GMP 粗糙度").Level);
        Assert.Equal("内圆角 R1 小于 R3 不易清洁", Row(r, "GMP 圆角").Detail);
        Assert.Equal("不锈钢无需表面处理", Row(r, "表面处理").Detail);
    }

    [Fact]
    public void AssemblyCheckFindsOverlapFromBoxesAndOpenPartsFaults()
    {
        // asm.json comes first, so the assembly is the active document. The parts opened after it
        // are what the open-document rows read, such as material and purchased part. The 20 cm³
        // comes from the stub's box overlap.
        ICadHost host = Start("asm.json", "part.json", "tank.json", "oring.json", "motor.json");
        CheckReport r = Checks.AssemblyRules(host.Capture(host.GetActiveDocument()));
        Assert.Equal("顶层 5 / 全部 7", Row(r, "结构").Detail);
        Assert.Equal("1 对干涉: 罐体:1 ↔ 搅拌轴:1 (20 cm³)", Row(r, "静态干涉").Detail);
        Assert.Equal("物料接触件非不锈钢: 罐体.ipt(Q235)", Row(r, "GMP 材料合规").Detail);
        Assert.Equal(Warn, Row(r, "密封件材料").Level);
        Assert.Equal("外购件缺少型号: 电机.ipt", Row(r, "外购件").Detail);
        Assert.Equal("非西门子电气件: 电机:1", Row(r, "电气/西门子").Detail);
        Assert.Equal("电机:1、减速机:1", Row(r, "动力系统").Detail);
    }

    [Fact]
    public void DrawingCheckFindsViewOutsideBorderUnresolvedDimensionAndMissingSpec()
    {
        ICadHost host = Start("drawing.json");
        CheckReport r = Checks.DrawingRules(host.Capture(host.GetActiveDocument()));
        Assert.Equal("1 个视图/标注超出图框", Row(r, "图纸:1 图框").Detail);
        Assert.Equal("标题栏缺少: 设计", Row(r, "图纸:1 标题栏").Detail);
        Assert.Equal("1 个视图需要更新", Row(r, "图纸:1 视图更新").Detail);
        Assert.Equal("1 个尺寸含未解析值 \"?\"", Row(r, "图纸:1 尺寸公差").Detail);
        Assert.Equal("技术要求缺少: 表面处理", Row(r, "图纸:1 技术要求").Detail);
    }

    [Fact]
    public void PartWithoutCylinderCancelsThePickAndSkipsTheFit()
    {
        CheckReport r = PartReport("tank.json");
        Assert.Equal("未指定配合直径, 跳过", Row(r, "公差配合").Detail);
        Assert.Equal(Warn, Row(r, "文档状态").Level);
        Assert.Equal(Error, Row(r, "GMP 材料").Level);
        Assert.Equal("未标注 Ra, 物料接触面应 ≤ Ra 0.8", Row(r, "GMP 粗糙度").Detail);
        Assert.Equal("未填写表面处理 (Q235)", Row(r, "表面处理").Detail);
    }
}
