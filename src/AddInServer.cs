/*
 * Hooks design-check and design-data-query commands into the Inventor ribbons as a COM add-in.
 * Activate stores the application and client id, publishes an InventorHost through AppState, and
 * adds one tab with a check panel and a query panel to five ribbons. Buttons come from GetDef,
 * which caches each definition by internal name, so all ribbons share one definition per command.
 * A click reaches CommandInvoker, which runs the matching Checks action and reports any exception
 * in a message box. Deactivate deletes the tab again, found by the same TabId, from the same five
 * ribbons.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Inventor;
using DorvoRia.Core;

namespace DorvoRia.InventorLink
{
    [Guid("D422E0BF-02D0-4DAE-958A-7BBA80B718E9")]
    [ComVisible(true)]
    [ProgId("DorvoRia.InventorLink.AddInServer")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class AddInServer : Inventor.ApplicationAddInServer
    {
        /// <summary>
        /// These ids are used both to find existing items and to create them, and Deactivate finds
        /// the tab by TabId, so creation and removal depend on them matching.
        /// </summary>
        public const string TabId       = "InvDesignCheck_Tab";
        public const string PanelId     = "InvDesignCheck_Panel";
        public const string PanelQueryId = "InvDesignCheck_PanelQuery";

        /// <summary>
        /// Static, so it is shared by every instance, and entries stay after Deactivate, which
        /// never clears it.
        /// </summary>
        private static Dictionary<string, Inventor.ButtonDefinition> mDefs = new Dictionary<string, Inventor.ButtonDefinition>();

        private Application mApp;
        private string      mClientId;

        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            // Each lookup has its own try, so a failure reading the client id still leaves mApp
            // set.
            try { mApp = addInSiteObject.Application; } catch { }
            try { mClientId = addInSiteObject.Parent.ClientId; } catch { }

            // Without an application neither the host nor the ribbon is set up.
            if (mApp == null) return;

            // 设置全局宿主
            AppState.Host = new InventorHost(mApp);

            // 注册 UI
            try { CreateRibbon(); } catch { }
        }

        private void CreateRibbon()
        {
            UserInterfaceManager uiMgr = mApp.UserInterfaceManager;

            // This list must match the one in Deactivate, or tabs added here are left behind.
            string[] ribbonNames = { "Part", "Assembly", "Drawing", "Presentation", "ZeroDoc" };

            foreach (var rn in ribbonNames)
            {
                // A ribbon name the host lacks throws here and is skipped without stopping the
                // others.
                try
                {
                    Ribbon ribbon = uiMgr.Ribbons[rn];
                    AddTabToRibbon(ribbon);
                }
                catch { }
            }
        }

        private void AddTabToRibbon(Ribbon ribbon)
        {
            // ── 检查面板 ──
            RibbonTab checkTab = null;
            // A missing tab throws from the indexer and leaves null, which leads to Add; on a
            // later activation the existing tab is reused.
            try { checkTab = ribbon.RibbonTabs[TabId]; } catch { }
            if (checkTab == null)
                checkTab = ribbon.RibbonTabs.Add(
                    "DorvoRia Res", TabId, "", "", false, false);

            RibbonPanel checkPanel = null;
            try { checkPanel = checkTab.RibbonPanels[PanelId]; } catch { }
            if (checkPanel == null)
                checkPanel = checkTab.RibbonPanels.Add("设计检查", PanelId, "", "", false);

            // Buttons are added only to an empty panel, so a panel that already exists gets no
            // duplicate buttons.
            if (checkPanel.CommandControls.Count == 0)
            {
                checkPanel.CommandControls.AddButton(GetDef("零件检查", "InvDesignCheck_CmdPart",
                    "对当前零件进行三维标注、公差配合、GMP 检查",
                    "零件检查：标注统计、公差配合(GB/T 275)、形位公差、粗糙度、螺纹孔、物料接触 GMP、表面处理",
                    Checks.PartCheck));
                checkPanel.CommandControls.AddButton(GetDef("装配检查", "InvDesignCheck_CmdAsm",
                    "对当前装配进行 GMP、密封、干涉、外购件检查",
                    "装配检查：GMP 材料合规、密封件、清洁性、粗糙度、静态干涉、外购件、电气/西门子、动力系统",
                    Checks.AssemblyCheck));
                checkPanel.CommandControls.AddButton(GetDef("工程图检查", "InvDesignCheck_CmdDrw",
                    "对当前工程图进行标注与 spec 技术要求检查",
                    "工程图检查：图框、标题栏、视图更新、尺寸公差、标注统计、spec 技术要求关键词齐全性", Checks.DrawingCheck));
                checkPanel.CommandControls.AddButton(GetDef("导出报告", "InvDesignCheck_CmdExport",
                    "导出检查报告(Excel/CSV)", "导出检查报告(Excel/CSV)", Checks.ExportReport));
                checkPanel.CommandControls.AddButton(GetDef("使用说明", "InvDesignCheck_CmdHelp",
                    "查看检查项清单与使用说明", "查看检查项清单与使用说明", Checks.Help));
            }

            // ── 数据查询面板 ──
            RibbonPanel queryPanel = null;
            try { queryPanel = checkTab.RibbonPanels[PanelQueryId]; } catch { }
            if (queryPanel == null)
                queryPanel = checkTab.RibbonPanels.Add("设计数据查询", PanelQueryId, "", "", false);

            if (queryPanel.CommandControls.Count == 0)
            {
                queryPanel.CommandControls.AddButton(GetDef("卡簧槽查询", "InvDesignCheck_CmdCirclip",
                    "轴用/孔用弹性挡圈槽尺寸查询 (GB/T 894)",
                    "卡簧槽: 输入轴径/孔径, 查询挡圈型号、槽径、槽宽、槽深",
                    Checks.CirclipQuery));
                queryPanel.CommandControls.AddButton(GetDef("键槽查询", "InvDesignCheck_CmdKeyway",
                    "平键键槽尺寸查询 (GB/T 1095)",
                    "键槽: 输入轴径, 查询键尺寸 b×h、轴槽深、轮毂槽深",
                    Checks.KeywayQuery));
                queryPanel.CommandControls.AddButton(GetDef("O型密封圈查询", "InvDesignCheck_CmdOring",
                    "O 型密封圈设计与沟槽尺寸查询 (GB/T 3452.1)",
                    "O型密封圈: 查询圈规格、沟槽尺寸、压缩量",
                    Checks.OringQuery));
                queryPanel.CommandControls.AddButton(GetDef("轴承挡圈查询", "InvDesignCheck_CmdBRing",
                    "轴承挡圈与挡边设计查询",
                    "轴承挡圈: 查询挡圈规格、挡边高度、安装槽尺寸",
                    Checks.BearingRingQuery));
            }
        }

        /// <summary>
        /// Maps an internal name to an icon key by its suffix, e.g. "InvDesignCheck_CmdBRing" gives
        /// "bearing"; a name with no known suffix falls back to "help".
        /// </summary>
        static string IconName(string internalName)
        {
            if (internalName.EndsWith("Part")) return "part";
            if (internalName.EndsWith("Asm")) return "asm";
            if (internalName.EndsWith("Drw")) return "drw";
            if (internalName.EndsWith("Export")) return "export";
            if (internalName.EndsWith("Help")) return "help";
            if (internalName.EndsWith("Circlip")) return "circlip";
            if (internalName.EndsWith("Keyway")) return "keyway";
            if (internalName.EndsWith("Oring")) return "oring";
            if (internalName.EndsWith("BRing")) return "bearing";
            return "help";
        }

        /// <summary>
        /// An unknown key also yields ToolIcon.Help, so every button gets an icon value.
        /// </summary>
        static ToolIcon IconEnum(string name)
        {
            switch (name)
            {
                case "part": return ToolIcon.Part;
                case "asm": return ToolIcon.Assembly;
                case "drw": return ToolIcon.Drawing;
                case "export": return ToolIcon.Export;
                case "help": return ToolIcon.Help;
                case "circlip": return ToolIcon.Circlip;
                case "keyway": return ToolIcon.Keyway;
                case "oring": return ToolIcon.Oring;
                case "bearing": return ToolIcon.Bearing;
                default: return ToolIcon.Help;
            }
        }

        /// <summary>
        /// Reuses the definition kept under the internal name, else adds a button definition with
        /// its icons and hooks OnExecute to the action.
        /// </summary>
        private ButtonDefinition GetDef(string displayName, string internalName, string description, string tooltip, Action action)
        {
            ButtonDefinition def;
            // A cached definition is returned as is: the texts and action passed on a later call
            // are ignored, and the icons are not rendered again.
            if (mDefs.TryGetValue(internalName, out def)) return def;
            object small = null, large = null;
            try
            {
                ToolIcon icon = IconEnum(IconName(internalName));
                // Renders the same icon at 16 and 32 pixels for the small and large button images.
                small = PictureConverter.ToPicture(ToolIcons.Render(icon, 16));
                large = PictureConverter.ToPicture(ToolIcons.Render(icon, 32));
            }
            // Mono has no OLE pictures: the button is then added without icons.
            catch { small = large = null; }
            def = mApp.CommandManager.ControlDefinitions.AddButtonDefinition(displayName, internalName,
                CommandTypesEnum.kQueryOnlyCmdType, mClientId, description, tooltip, small, large);
            // Each new definition gets its own CommandInvoker holding the action. The cache means
            // the handler is attached only once per internal name, however many ribbons use the
            // button.
            def.OnExecute += new CommandInvoker { action = action }.Execute;
            mDefs[internalName] = def;
            return def;
        }

        /// <summary>Turns an image into the picture object Inventor takes for button icons.</summary>
        private sealed class PictureConverter : System.Windows.Forms.AxHost
        {
            /// <summary>
            /// Never instantiated. It derives from AxHost only to reach the protected static
            /// GetIPictureDispFromPicture.
            /// </summary>
            private PictureConverter() : base("") { }
            public static object ToPicture(System.Drawing.Image image) { return GetIPictureDispFromPicture(image); }
        }

        /// <summary>
        /// No command ids are handled here, and the add-in exposes no automation object.
        /// </summary>
        public void ExecuteCommand(int commandID) { }
        public object Automation { get { return null; } }

        public void Deactivate()
        {
            // If activation never set mApp, the access below throws and the outer catch ends the
            // call quietly.
            try
            {
                UserInterfaceManager uiMgr = mApp.UserInterfaceManager;
                string[] ribbonNames = { "Part", "Assembly", "Drawing", "Presentation", "ZeroDoc" };
                foreach (var rn in ribbonNames)
                {
                    try
                    {
                        // Each ribbon has its own try, so one missing ribbon or tab does not stop
                        // removal from the rest.
                        Ribbon r = uiMgr.Ribbons[rn];
                        RibbonTab tab = null;
                        try { tab = r.RibbonTabs[TabId]; } catch { }
                        // Deleting the tab also removes its panels and buttons, but the button
                        // definitions stay registered and cached in mDefs.
                        if (tab != null) { try { tab.Delete(); } catch { } }
                    }
                    catch { }
                }
            }
            catch { }
        }

        private sealed class CommandInvoker
        {
            public Action action;

            /// <summary>
            /// The context map is not used. Exceptions from the action are caught and shown as a
            /// message box, so they do not pass back into Inventor's event call.
            /// </summary>
            public void Execute(NameValueMap context)
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("执行出错: " + ex.Message);
                }
            }
        }
    }
}
