/*
 * Gathers one part document's model facts into a single ModelInfo: annotation counts, how many
 * dimensions carry a non-nominal tolerance, the first surface-texture text, the thread feature
 * count and first designation, and the smallest positive fillet radius. The work runs in three
 * independent blocks, and each binds the component definition again from the passed object. A
 * failure while reading annotations therefore still leaves the thread and fillet facts to be read.
 */
using System;
using System.Windows.Forms;
using Inventor;
using DorvoRia.Core;

namespace DorvoRia.InventorLink
{
    public partial class InventorHost : ICadHost
    {
        /// <summary>
        /// Reads annotation, tolerance, surface-texture, thread and fillet facts
        /// from a part document. Every property is bound late through `dynamic`,
        /// and each sub-read is wrapped in try/catch so an edge case in one aspect
        /// doesn't abort the whole read.
        /// </summary>
        private ModelInfo ReadModelInfo(object d)
        {
            ModelInfo mi = new ModelInfo();

            try
            {
                dynamic doc = d;
                dynamic def = doc.ComponentDefinition;
                dynamic annotations = def.ModelAnnotations;

                // ---- Counts (dynamic binding) ----
                try { mi.DimCount = (int)annotations.ModelDimensions.Count; }
                catch { /* leave 0 if any sub-read fails */ }

                try { mi.FcfCount = (int)annotations.ModelFeatureControlFrames.Count; }
                catch { }

                try { mi.TexCount = (int)annotations.ModelSurfaceTextureSymbols.Count; }
                catch { }

                try { mi.DatumCount = (int)annotations.ModelDatumIdentifiers.Count; }
                catch { }

                try { mi.ThreadNoteCount = (int)annotations.ModelHoleThreadNotes.Count; }
                catch { }

                // ---- Per-dim tolerance ----
                if (mi.DimCount > 0)
                {
                    try
                    {
                        int tolCount = 0;
                        // The collection is indexed from 1, so the loop runs from 1 to DimCount
                        // inclusive. If the count read above failed, DimCount stays 0 and this
                        // block is skipped.
                        for (int i = 1; i <= mi.DimCount; i++)
                        {
                            // A dimension whose read throws is left uncounted and clears
                            // TolReadable, but the loop goes on, so TolCount can end up as a
                            // partial count.
                            try
                            {
                                dynamic dim = annotations.ModelDimensions[i];
                                dynamic tol = dim.Definition.Tolerance;
                                // A null or nominal tolerance counts as untoleranced; for example,
                                // three dimensions with one non-nominal type give TolCount 1.
                                bool toleranced = tol != null
                                                  && tol.ToleranceType != ToleranceTypeEnum.kNominalTolerance;
                                if (toleranced) tolCount++;
                            }
                            catch { mi.TolReadable = false; }
                        }
                        mi.TolCount = tolCount;
                    }
                    catch { mi.TolReadable = false; }
                }

                // ---- Surface texture text readback (first symbol only) ----
                if (mi.TexCount > 0)
                {
                    try
                    {
                        // Only the symbol at index 1 is read; no other symbol's text is kept.
                        mi.FirstTexText = Convert.ToString(annotations.ModelSurfaceTextureSymbols[1].Text);
                    }
                    catch { }
                }
            }
            catch { }

            // ---- Thread features: count and first designation ----
            try
            {
                // Rebinding here keeps this block independent of whether the annotation block
                // succeeded.
                dynamic doc = d;
                dynamic def = doc.ComponentDefinition;
                dynamic feats = def.Features;

                dynamic threadsCollection = feats.ThreadFeatures;
                // If Count throws, ThreadFeatureCount keeps its prior value and no designation is
                // read.
                mi.ThreadFeatureCount = (int)threadsCollection.Count;
                if (mi.ThreadFeatureCount > 0)
                {
                    try
                    {
                        mi.ThreadDesignation = Convert.ToString(
                            threadsCollection[1].Designation);
                    }
                    catch { /* leave null */ }
                }
            }
            catch { /* leave at default zero/false */ }

            // ---- Smallest fillet radius (Inventor reports cm; stored in mm) ----
            try
            {
                dynamic doc = d;
                dynamic def = doc.ComponentDefinition;
                dynamic feats = def.Features;

                dynamic filletsCollection = feats.FilletFeatures;
                int total = (int)filletsCollection.Count;
                // -1 only marks that nothing has been found yet; minRSeen, not this value, decides
                // whether minR is valid.
                double minR = -1;
                bool minRSeen = false;
                for (int i = 1; i <= total; i++)
                {
                    try
                    {
                        double r = (double)filletsCollection[i].Radius;
                        // Zero or negative radii are skipped, as is any fillet whose Radius read
                        // throws.
                        if (r > 0)
                        {
                            if (!minRSeen || r < minR) minR = r;
                            minRSeen = true;
                        }
                    }
                    catch { }
                }
                // For example, fillets of 0.5, 0.2 and 0 cm give minR 0.2 and a stored 2 mm; with
                // no positive radius the flag is false and the radius is -1.
                mi.MinFilletReadable = minRSeen;
                mi.MinFilletRadiusMM = minRSeen ? minR * 10 : -1;
            }
            catch { }

            // The object is returned even when every read failed, so callers get unfilled fields
            // rather than an exception.
            return mi;
        }
    }
}
