// Stand-in for the Inventor interop: documents are plain classes read from a JSON file by
// Documents.Open, with the members that the add-in reads from parts, assemblies and drawings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor
{
    /// <summary>
    /// Mimics the Inventor document model with data-only classes filled from JSON; apart from Open,
    /// the only behaviour is the box-based interference count and GetBounds.
    /// </summary>
    public enum DocumentTypeEnum { kPartDocumentObject = 12290, kAssemblyDocumentObject = 12291, kDrawingDocumentObject = 12292 }
    public enum ToleranceTypeEnum { kDefaultTolerance, kNominalTolerance, kSymmetricTolerance }
    public enum DrawingViewTypeEnum { kStandardDrawingViewType, kSectionDrawingViewType }

    public class Documents : Items<Document>
    {
        /// <summary>Reads the document from JSON; its full name is the file's full path with backslashes.</summary>
        public Document Open(string fullDocumentName)
        {
            var doc = JsonConvert.DeserializeObject<Document>(File.ReadAllText(fullDocumentName));
            doc.FullDocumentName = Path.GetFullPath(fullDocumentName).Replace('/', '\\');
            Add(doc);
            return doc;
        }
    }

    public class Document
    {
        public DocumentTypeEnum DocumentType;
        public bool Dirty;
        public string DisplayName, FullDocumentName;
        public Items<PropertySet> PropertySets;
        public ComponentDefinition ComponentDefinition;
        public Items<Sheet> Sheets;
    }

    public class PropertySet : List<Property> { }
    public class Property { public string Name; public object Value; }
    public class Named { public string Name; }
    public class TextItem { public string Text; }

    public class ComponentDefinition
    {
        public Named Material;
        public ModelAnnotations ModelAnnotations;
        public Features Features;
        public Items<ComponentOccurrence> Occurrences;
        public List<Face> Faces;

        /// <summary>One result per pair of occurrences in the set whose range boxes overlap; Volume in cm³.</summary>
        public Items<InterferenceResult> AnalyzeInterference(ObjectCollection set, object options)
        {
            // Unlike Inventor, which measures where the occurrences' solid bodies actually
            // intersect, this stub compares only range boxes. Each pair whose boxes overlap on all
            // three axes gives one result: overlaps of 2, 2 and 5 give Volume 20. Boxes that touch
            // or are apart give none.
            var occs = set.Cast<ComponentOccurrence>().ToList();
            var results = new Items<InterferenceResult>();
            for (int i = 0; i < occs.Count; i++)
                for (int j = i + 1; j < occs.Count; j++)
                {
                    Box a = occs[i].RangeBox, b = occs[j].RangeBox;
                    double dx = Overlap(a.MinPoint.X, a.MaxPoint.X, b.MinPoint.X, b.MaxPoint.X);
                    double dy = Overlap(a.MinPoint.Y, a.MaxPoint.Y, b.MinPoint.Y, b.MaxPoint.Y);
                    double dz = Overlap(a.MinPoint.Z, a.MaxPoint.Z, b.MinPoint.Z, b.MaxPoint.Z);
                    if (dx > 0 && dy > 0 && dz > 0)
                        results.Add(new InterferenceResult { OccurrenceOne = occs[i], OccurrenceTwo = occs[j], Volume = dx * dy * dz });
                }
            return results;
        }

        private static double Overlap(double min1, double max1, double min2, double max2)
        {
            return Math.Min(max1, max2) - Math.Max(min1, min2);
        }
    }

    public class ModelAnnotations
    {
        public Items<ModelDimension> ModelDimensions;
        public Items<TextItem> ModelSurfaceTextureSymbols;
        public Items<object> ModelFeatureControlFrames, ModelDatumIdentifiers, ModelHoleThreadNotes;
    }

    public class Tolerance { public ToleranceTypeEnum ToleranceType; }
    public class Toleranced { public Tolerance Tolerance; }
    public class ModelDimension { public Toleranced Definition; }
    public class DrawingDimension : Toleranced { public TextItem Text; }

    public class Features { public Items<ThreadFeature> ThreadFeatures; public Items<FilletFeature> FilletFeatures; }
    public class ThreadFeature { public string Designation; }
    public class FilletFeature { public double Radius; }
    public class Face : Named { public Cylinder Geometry; }
    public class Cylinder { public double Radius; }

    public class Box { public Point MinPoint, MaxPoint; }

    public class Bounded
    {
        public Box RangeBox;
        public void GetBounds(Point min, Point max)
        {
            min.X = RangeBox.MinPoint.X; min.Y = RangeBox.MinPoint.Y;
            max.X = RangeBox.MaxPoint.X; max.Y = RangeBox.MaxPoint.Y;
        }
    }

    public class ComponentOccurrence : Bounded { public string Name; public Items<ComponentOccurrence> SubOccurrences; }
    public class InterferenceResult { public ComponentOccurrence OccurrenceOne, OccurrenceTwo; public double Volume; }

    public class Sheet
    {
        public string Name;
        public double Width, Height;
        public Bounded Border;
        public Named TitleBlock;
        public Items<DrawingView> DrawingViews;
        public Items<DrawingDimension> DrawingDimensions;
        public Items<Bounded> FeatureControlFrames, SurfaceTextureSymbols;
        public Items<object> Centerlines, Balloons;
        public Items<TextItem> DrawingNotes;
    }

    public class DrawingView
    {
        public bool IsUpdateComplete = true;
        public DrawingViewTypeEnum ViewType;
        public Point Position;
        public double Width, Height;
    }
}
