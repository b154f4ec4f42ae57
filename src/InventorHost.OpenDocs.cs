/*
 * Lists the open part documents in the Inventor application, recording each one's display name,
 * properties, material and surface texture symbol count as a DocInfo in the snapshot's OpenDocs
 * list. A failed read of one field leaves that field unset, while any other exception silently
 * ends the whole scan.
 */
using System;
using DorvoRia.Core;

namespace DorvoRia.InventorLink
{
    public partial class InventorHost : ICadHost
    {
        private void ReadOpenDocs(DocSnapshot snap)
        {
            try
            {
                dynamic docs = mApp.Documents;
                int count = (int)docs.Count;
                // The loop runs from 1 to Count inclusive, matching the 1-based indexing used on
                // docs.
                for (int i = 1; i <= count; i++)
                {
                    dynamic doc = docs[i];
                    if (doc == null) continue;

                    // Only parts
                    try
                    {
                        Inventor.DocumentTypeEnum dt = (Inventor.DocumentTypeEnum)doc.DocumentType;
                        if (dt != Inventor.DocumentTypeEnum.kPartDocumentObject) continue;
                    }
                    catch { continue; }

                    DocInfo di = new DocInfo();
                    try { di.Name = Convert.ToString((object)doc.DisplayName); } catch { }
                    di.Props = ReadProps(doc);
                    // Try to get material from the document properties
                    di.Material = AppState.GetProp(di.Props, new[] { "Material", "材料", "材质" });
                    // The component definition's material is read only when the property lookup
                    // returned an empty string.
                    if (di.Material == "")
                    {
                        try
                        {
                            di.Material = Convert.ToString((object)doc.ComponentDefinition.Material.Name);
                        }
                        catch { }
                    }

                    // Count surface texture symbols
                    try
                    {
                        // If any step of this annotation chain throws, TexCount keeps its default
                        // value.
                        di.TexCount = (int)doc.ComponentDefinition.ModelAnnotations.ModelSurfaceTextureSymbols.Count;
                    }
                    catch { }

                    snap.OpenDocs.Add(di);
                }
            }
            catch { }
        }
    }
}
