/*
 * Adapts a running Inventor application to the DorvoRia.Core.ICadHost interface, reading documents
 * through COM calls and dynamic late binding. Capture builds a DocSnapshot in a fixed order: it
 * classifies the document with GetDocType, reads its properties, adds material, model and assembly
 * data for parts and assemblies, then drawing details, then the list of open documents. Most calls
 * are wrapped in empty catches, so a failing read leaves a default value (null, "" or 0) instead
 * of throwing.
 */
using System;

namespace DorvoRia.InventorLink
{
    /// <summary>Inventor 适配器 ICadHost</summary>
    public partial class InventorHost : DorvoRia.Core.ICadHost
    {
        private Inventor.Application mApp;
        public InventorHost(Inventor.Application app) { mApp = app; }
        public string AppName { get { return "Inventor"; } }
        /// <summary>
        /// Returns null when there is no active document or the COM call fails.
        /// </summary>
        public object GetActiveDocument() { try { return mApp.ActiveDocument; } catch { return null; } }
        public string GetDocType(object doc)
        {
            // Any document type other than these three, or a failed read, yields "".
            try { var dt = (Inventor.DocumentTypeEnum)(doc as dynamic).DocumentType;
                if (dt == Inventor.DocumentTypeEnum.kPartDocumentObject) return "Part";
                if (dt == Inventor.DocumentTypeEnum.kAssemblyDocumentObject) return "Assembly";
                if (dt == Inventor.DocumentTypeEnum.kDrawingDocumentObject) return "Drawing";
            } catch { }
            return "";
        }
        public void SetStatusText(string text) { try { mApp.StatusBarText = text; } catch { } }

        /// <summary>拾取圆柱面，返回直径 mm（单位 cm，直径=半径*20）。取消/非圆柱返回 0</summary>
        public double PickCylinderDiameterMM(out string faceName)
        {
            faceName = "手动输入";
            try
            {
                var sel = mApp.CommandManager.Pick(
                    Inventor.SelectionFilterEnum.kPartFaceCylindricalFilter,
                    "请选择轴承/配合圆柱面(轴或孔), 取消则手动输入直径");
                // A null selection means the user cancelled, so the caller falls back to typing
                // the diameter by hand.
                if (sel == null) { return 0; }
                var face = sel as Inventor.Face;
                if (face != null && face.Geometry is Inventor.Cylinder)
                {
                    var cyl = (Inventor.Cylinder)face.Geometry;
                    // Inventor reports lengths in cm, so a 1.25 cm radius gives 25 mm.
                    double dMM = cyl.Radius * 20.0; // cm → mm
                    try { faceName = Convert.ToString((face as dynamic).Name); } catch { }
                    return dMM;
                }
            }
            catch { }
            return 0;
        }

        public DorvoRia.Core.DocSnapshot Capture(object doc)
        {
            var s = new DorvoRia.Core.DocSnapshot(); dynamic d = doc;
            s.Kind = GetDocType(doc);
            try { s.Dirty = (bool)d.Dirty; } catch { }
            try { s.DisplayName = Convert.ToString(d.DisplayName); } catch { }
            // Folder keeps its trailing backslash, so "X\Y.ipt" gives "X\". If there is no
            // backslash, or it is the first character, Folder stays unset.
            try { string fn = Convert.ToString(d.FullDocumentName); int i = fn.LastIndexOf('\\'); if (i > 0) s.Folder = fn.Substring(0, i + 1); } catch { }
            s.Props = ReadProps(doc);
            // Asm is created for parts as well, so it is non-null for both kinds before
            // ReadAssemblyInfo runs.
            if (s.Kind == "Part" || s.Kind == "Assembly") { s.MaterialName = ReadMaterial(d); s.Model = ReadModelInfo(d); s.Asm = new DorvoRia.Core.AssemblyInfo(); }
            if (s.Kind == "Assembly") ReadAssemblyInfo(d, s);
            if (s.Kind == "Drawing") ReadDrawingInfo(d, s);
            ReadOpenDocs(s);
            return s;
        }

        private System.Collections.Generic.Dictionary<string, string> ReadProps(object doc)
        {
            var props = new System.Collections.Generic.Dictionary<string, string>();
            try { dynamic pss = (doc as dynamic).PropertySets; foreach (var ps in (System.Collections.IEnumerable)pss)
                { Inventor.PropertySet p = (Inventor.PropertySet)ps; foreach (Inventor.Property prop in p)
                    { try { string n = Convert.ToString(prop.Name); string v = Convert.ToString(prop.Value); if (!string.IsNullOrEmpty(n) && !props.ContainsKey(n)) props[n] = v ?? ""; } catch { } } } } catch { }
            return props;
        }
    }
}
