/*
 * Fills the snapshot's assembly info from an Inventor assembly document. It records the top-level
 * occurrence count, the names of occurrences at every depth, and an interference check over the
 * top-level occurrences. Most Inventor reads are wrapped separately, so a failing property leaves
 * its field unset and the rest still runs. Only a failure of the interference step as a whole is
 * recorded, as state 2 with its message.
 */
using System;
using System.Windows.Forms;
using Inventor;
using DorvoRia.Core;

namespace DorvoRia.InventorLink
{
    public partial class InventorHost : ICadHost
    {
        private void ReadAssemblyInfo(dynamic d, DocSnapshot snap)
        {
            AssemblyInfo asm = snap.Asm;
            try
            {
                dynamic occs = d.ComponentDefinition.Occurrences;
                // A failed Count leaves TopLevelCount as it was, but names are still collected.
                try { asm.TopLevelCount = (int)occs.Count; } catch { }
                CollectOccurrenceNames(occs, asm.OccurrenceNames);
            }
            catch { }

            try
            {
                dynamic def = d.ComponentDefinition;
                // Inventor collections are 1-based, so the loop copies items 1 through Count into
                // this transient collection, which AnalyzeInterference takes as the set to check.
                ObjectCollection occurrences = mApp.TransientObjects.CreateObjectCollection(Type.Missing);
                dynamic defOccs = def.Occurrences;
                int n = (int)defOccs.Count;
                for (int i = 1; i <= n; i++)
                    occurrences.Add(defOccs[i]);
                dynamic results = def.AnalyzeInterference(occurrences, null);
                int cnt = (int)results.Count;
                if (cnt > 0) asm.InterferenceState = 1;
                // State 1 reflects any positive count, but at most the first 50 pairs are kept;
                // for example, 120 results store 50.
                for (int i = 1; i <= cnt && i <= 50; i++)
                {
                    var p = new InterferencePair();
                    try
                    {
                        dynamic item = results[i];
                        try { p.Name1 = System.Convert.ToString(item.OccurrenceOne.Name); } catch { }
                        try { p.Name2 = System.Convert.ToString(item.OccurrenceTwo.Name); } catch { }
                        try { p.VolumeCM3 = (double)item.Volume; } catch { }
                        asm.Interferences.Add(p);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                asm.InterferenceState = 2;
                asm.InterferenceError = ex.Message;
            }
        }

        /// <summary>Adds each occurrence's name, then those of its sub-occurrences, at every level.</summary>
        private void CollectOccurrenceNames(dynamic occs, System.Collections.Generic.List<string> names)
        {
            int n = 0;
            // If Count can't be read, n stays 0 and nothing is added at this level.
            try { n = (int)occs.Count; } catch { }
            for (int i = 1; i <= n; i++)
            {
                try
                {
                    dynamic occ = occs[i];
                    try { names.Add(System.Convert.ToString(occ.Name)); } catch { }
                    try { CollectOccurrenceNames(occ.SubOccurrences, names); } catch { }
                }
                catch { }
            }
        }
    }
}
