/*
 * Reads the material name of a late-bound Inventor object for the host.
 */
using Inventor;
using DorvoRia.Core;
using System;
using System.Windows.Forms;

namespace DorvoRia.InventorLink
{
    public partial class InventorHost : ICadHost
    {
        private string ReadMaterial(dynamic d)
        {
            // Any exception along the dynamic property chain yields an empty string instead.
            try { return Convert.ToString(d.ComponentDefinition.Material.Name); }
            catch { return ""; }
        }
    }
}
