// Plays Inventor's part, which is not here: opens the JSON documents named on the command line (the
// first is the active one), activates the add-in and shows a button per command on its ribbon tab.
using System;
using System.Windows.Forms;
using DorvoRia.InventorLink;
using Inventor;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var app = new Inventor.Application();
        foreach (string path in args) app.Documents.Open(path);
        if (app.Documents.Count > 0) app.ActiveDocument = app.Documents[1];
        var site = new ApplicationAddInSite { Application = app, Parent = new ApplicationAddIn { ClientId = typeof(AddInServer).GUID.ToString("B").ToUpper() } };
        var addIn = new AddInServer();
        addIn.Activate(site, true);

        var form = new Form { Text = "Inventor 示例宿主 - " + (app.ActiveDocument?.DisplayName ?? "无文档"), Width = 760, Height = 160 };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
        var status = new StatusStrip();
        var statusText = new ToolStripStatusLabel();
        status.Items.Add(statusText);
        foreach (RibbonPanel panel in app.UserInterfaceManager.Ribbons["Part"].RibbonTabs[AddInServer.TabId].RibbonPanels)
        {
            buttons.Controls.Add(new Label { Text = panel.DisplayName + ":", AutoSize = true, Padding = new Padding(0, 8, 0, 0) });
            foreach (ButtonDefinition def in panel.CommandControls)
            {
                var button = new Button { Text = def.DisplayName, AutoSize = true };
                button.Click += (s, e) => { def.Execute(); statusText.Text = app.StatusBarText; };
                buttons.Controls.Add(button);
            }
        }
        form.Controls.Add(buttons);
        form.Controls.Add(status);
        form.FormClosed += (s, e) => addIn.Deactivate();
        System.Windows.Forms.Application.Run(form);
    }
}
