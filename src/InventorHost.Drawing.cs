/*
 * Walks every sheet of an Inventor drawing through late-bound COM calls and fills one SheetInfo
 * per sheet, which is appended to the snapshot's Sheets list. Each sheet gets its size, border
 * extent, title block name, view and section counts, out-of-date views, view rectangles, dimension
 * statistics, symbol counts, note texts and symbol bounding boxes. Nearly every read sits in its
 * own try/catch. A failed property leaves that field as it was, and the scan moves on to the next
 * item.
 */
using System;
using System.Linq;
using DorvoRia.Core;
using Inventor;

namespace DorvoRia.InventorLink
{
    public partial class InventorHost : ICadHost
    {
        /// <summary>
        /// Takes the drawing as dynamic, so member names resolve only at run time. A missing member
        /// throws and is caught here instead of failing to compile.
        /// </summary>
        private void ReadDrawingInfo(dynamic d, DocSnapshot snap)
        {
            try
            {
                // If the sheet count itself cannot be read, the outer catch ends the method
                // without adding any sheets.
                int sheetCount = (int)d.Sheets.Count;
                // Inventor collections are 1-based, so the loop runs from 1 to sheetCount
                // inclusive.
                for (int i = 1; i <= sheetCount; i++)
                {
                    var info = new SheetInfo();
                    try
                    {
                        // A sheet is skipped, and not added to the snapshot, only when fetching it
                        // or reading its name throws. All later reads have their own catches.
                        dynamic sheet = d.Sheets[i];
                        info.Name = Convert.ToString(sheet.Name);
                        // Width and height are read separately, so a failure in one does not lose
                        // the other.
                        try { info.SheetWidth = (double)sheet.Width; } catch { }
                        try { info.SheetHeight = (double)sheet.Height; } catch { }

                        // Border
                        try
                        {
                            dynamic border = sheet.Border;
                            // A sheet without a border yields null here. HasBorder then stays
                            // unset and BorderRect is not assigned.
                            if (border != null)
                            {
                                info.HasBorder = true;
                                try
                                {
                                    dynamic rb = border.RangeBox;
                                    // T and B take the range box's minimum and maximum Y, so T
                                    // holds the lower Y value in sheet coordinates.
                                    info.BorderRect = new RectD
                                    {
                                        L = (double)rb.MinPoint.X, T = (double)rb.MinPoint.Y,
                                        R = (double)rb.MaxPoint.X, B = (double)rb.MaxPoint.Y,
                                    };
                                }
                                catch { }
                            }
                        }
                        catch { }

                        // TitleBlock
                        try
                        {
                            // HasTitleBlock is set before the name read. A title block whose name
                            // cannot be read still counts as present.
                            dynamic tb = sheet.TitleBlock;
                            if (tb != null)
                            {
                                info.HasTitleBlock = true;
                                try { info.TitleBlockName = Convert.ToString(tb.Name); } catch { }
                            }
                        }
                        catch { }

                        // Drawing views: update status + dimensions
                        try
                        {
                            dynamic views = sheet.DrawingViews;
                            info.ViewCount = (int)views.Count;
                            for (int v = 1; v <= info.ViewCount; v++)
                            {
                                dynamic view = views[v];
                                // Each view whose update is not complete adds one to UpdateNeeded.
                                // A view whose status cannot be read adds nothing.
                                try { if (!(bool)view.IsUpdateComplete) info.UpdateNeeded++; } catch { }
                                // Count section views
                                try
                                {
                                    // Only views of the section type are counted. Detail and other
                                    // view types are not.
                                    if ((DrawingViewTypeEnum)view.ViewType == DrawingViewTypeEnum.kSectionDrawingViewType)
                                        info.SectionCount++;
                                }
                                catch { }
                                try
                                {
                                    dynamic pos = view.Position;
                                    // Position is the view's centre, so the rectangle spans half
                                    // the width and height on each side. For example, centre (10,
                                    // 8) with width 4 and height 2 gives L=8, T=7, R=12, B=9.
                                    double w = (double)view.Width, h = (double)view.Height;
                                    info.ViewRects.Add(new RectD
                                    {
                                        L = (double)pos.X - w / 2, T = (double)pos.Y - h / 2,
                                        R = (double)pos.X + w / 2, B = (double)pos.Y + h / 2,
                                    });
                                }
                                catch { }
                            }
                        }
                        catch { }

                        // Dims / tolerances / unresolved values on the sheet.
                        try
                        {
                            dynamic dims = sheet.DrawingDimensions;
                            info.DimCount = (int)dims.Count;
                            for (int v = 1; v <= info.DimCount; v++)
                            {
                                dynamic dim = dims[v];
                                try
                                {
                                    // Any tolerance type other than the default counts as a
                                    // toleranced dimension.
                                    if ((ToleranceTypeEnum)dim.Tolerance.ToleranceType != ToleranceTypeEnum.kDefaultTolerance)
                                        info.DimTolCount++;
                                }
                                catch { }
                                try
                                {
                                    string t = Convert.ToString(dim.Text.Text);
                                    // Dimension text containing a question mark anywhere, such as
                                    // "12.5?", counts toward DimQuestionCount.
                                    if (t.Contains("?")) info.DimQuestionCount++;
                                }
                                catch { }
                            }
                        }
                        catch { }

                        // FCFs / textures / centerlines / balloons counts, note texts per sheet
                        try { info.FcfCount = (int)sheet.FeatureControlFrames.Count; } catch { }
                        try { info.TexCount = (int)sheet.SurfaceTextureSymbols.Count; } catch { }
                        try { info.CenterlineCount = (int)sheet.Centerlines.Count; } catch { }
                        try { info.BalloonCount = (int)sheet.Balloons.Count; } catch { }
                        try
                        {
                            dynamic notes = sheet.DrawingNotes;
                            int nc = (int)notes.Count;
                            for (int n = 1; n <= nc; n++)
                            {
                                // A note whose text cannot be read is skipped, so NotesTexts may
                                // hold fewer entries than the sheet has notes.
                                try { info.NotesTexts.Add(Convert.ToString(notes[n].Text)); } catch { }
                            }
                        }
                        catch { }

                        // Per-element bounding boxes of FCFs and surface texture symbols.
                        try
                        {
                            // The loop bound comes from the FcfCount read above. If that read
                            // failed, the loop uses whatever value the field already held.
                            int fc = info.FcfCount;
                            for (int i2 = 1; i2 <= fc; i2++)
                            {
                                try
                                {
                                    dynamic fcf = sheet.FeatureControlFrames[i2];
                                    // GetBounds writes into the two points passed to it, so fresh
                                    // points are created for each frame before the call.
                                    var min = mApp.TransientGeometry.CreatePoint2d(0, 0);
                                    var max = mApp.TransientGeometry.CreatePoint2d(0, 0);
                                    // The min/max corners map to L/T and R/B in the same way as
                                    // the border rectangle.
                                    fcf.GetBounds(min, max);
                                    info.FcfRects.Add(new RectD
                                    {
                                        L = min.X, T = min.Y,
                                        R = max.X, B = max.Y,
                                    });
                                }
                                catch { }
                            }
                            // The surface texture loop follows the same pattern as the feature
                            // control frames, bounded by the TexCount read earlier.
                            int tc = info.TexCount;
                            for (int i2 = 1; i2 <= tc; i2++)
                            {
                                try
                                {
                                    dynamic tex = sheet.SurfaceTextureSymbols[i2];
                                    var min = mApp.TransientGeometry.CreatePoint2d(0, 0);
                                    var max = mApp.TransientGeometry.CreatePoint2d(0, 0);
                                    tex.GetBounds(min, max);
                                    info.TexRects.Add(new RectD
                                    {
                                        L = min.X, T = min.Y,
                                        R = max.X, B = max.Y,
                                    });
                                }
                                catch { }
                            }
                        }
                        catch { }

                        // The sheet is added only after all reads have run, however many of them
                        // failed, so partial data is kept.
                        snap.Sheets.Add(info);
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
