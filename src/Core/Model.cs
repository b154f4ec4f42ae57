/*
 * Defines the data that passes between the CAD host and the checks. ICadHost is the checks' only
 * way into the CAD program: it returns the active document and its kind, picks faces, sets the
 * status text and flattens a document into a DocSnapshot of plain fields. Model and Asm have no
 * default value, so Capture must fill Model for parts and Asm for assemblies before the matching
 * rules read them. AppState holds the one shared host and the last report as static fields.
 * ToolIcons draws placeholder button images.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DorvoRia.Core
{
    /// <summary>宿主 CAD 接口：检查只经由它读取当前文档</summary>
    public interface ICadHost
    {
        string AppName { get; }
        object GetActiveDocument();
        string GetDocType(object doc);
        void SetStatusText(string text);
        /// <summary>
        /// PartCheck treats a return of 0 as "no diameter" and then asks the user to type one.
        /// </summary>
        double PickCylinderDiameterMM(out string faceName);
        DocSnapshot Capture(object doc);
    }

    public class DocSnapshot
    {
        public string Kind, DisplayName, Folder, MaterialName;
        public bool Dirty;
        public Dictionary<string, string> Props = new Dictionary<string, string>();
        public ModelInfo Model;
        public AssemblyInfo Asm;
        public List<SheetInfo> Sheets = new List<SheetInfo>();
        public List<DocInfo> OpenDocs = new List<DocInfo>();
    }

    public class ModelInfo
    {
        public int DimCount, TolCount, FcfCount, TexCount, DatumCount, ThreadNoteCount, ThreadFeatureCount;
        /// <summary>
        /// TolReadable starts true, so tolerances count as readable unless the host says otherwise.
        /// MinFilletReadable starts false, so MinFilletRadiusMM (default −1) is ignored until the
        /// host sets both.
        /// </summary>
        public bool TolReadable = true, MinFilletReadable;
        public string FirstTexText, ThreadDesignation;
        public double MinFilletRadiusMM = -1;
    }

    public class AssemblyInfo
    {
        /// <summary>
        /// AssemblyRules reads InterferenceState as 1 = interferences found, 2 = analysis failed,
        /// and anything else as none.
        /// </summary>
        public int TopLevelCount, InterferenceState;
        public string InterferenceError;
        public List<string> OccurrenceNames = new List<string>();
        public List<InterferencePair> Interferences = new List<InterferencePair>();
    }

    public class InterferencePair { public string Name1, Name2; public double VolumeCM3; }

    /// <summary>T 为较小的 Y，B 为较大的 Y</summary>
    public struct RectD { public double L, T, R, B; }

    public class SheetInfo
    {
        public string Name, TitleBlockName;
        public double SheetWidth, SheetHeight;
        public bool HasBorder, HasTitleBlock;
        public RectD BorderRect;
        public int ViewCount, UpdateNeeded, SectionCount, DimCount, DimTolCount, DimQuestionCount;
        public int FcfCount, TexCount, CenterlineCount, BalloonCount;
        public List<RectD> ViewRects = new List<RectD>(), FcfRects = new List<RectD>(), TexRects = new List<RectD>();
        public List<string> NotesTexts = new List<string>();
    }

    public class DocInfo
    {
        public string Name, Material;
        public Dictionary<string, string> Props;
        public int TexCount;
    }

    public static class AppState
    {
        public static ICadHost Host;
        public static CheckReport LastReport;

        /// <summary>按顺序取第一个非空属性值，没有则为 ""</summary>
        public static string GetProp(Dictionary<string, string> props, string[] keys)
        {
            foreach (var k in keys)
            {
                string v;
                // A null dictionary gives "". A key whose value is empty falls through to the next
                // key: {"Title": ""} with keys {"Title", "名称"} goes on to 名称.
                if (props != null && props.TryGetValue(k, out v) && !string.IsNullOrEmpty(v)) return v;
            }
            return "";
        }
    }

    public enum ToolIcon { Part, Assembly, Drawing, Export, Help, Circlip, Keyway, Oring, Bearing }

    public static class ToolIcons
    {
        /// <summary>图标原图不在源码中：绘制带首字母的占位方块</summary>
        public static Bitmap Render(ToolIcon icon, int size)
        {
            // The caller owns and must dispose the returned bitmap. The letter is the first
            // character of the enum name; all nine letters differ.
            var bmp = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, size / 2f, GraphicsUnit.Pixel))
            {
                g.Clear(Color.SteelBlue);
                var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                g.DrawString(icon.ToString().Substring(0, 1), font, Brushes.White, new RectangleF(0, 0, size, size), fmt);
            }
            return bmp;
        }
    }
}
