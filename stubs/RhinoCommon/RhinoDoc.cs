// Stand-in for Rhino's SDK (RhinoCommon): a document of points in a unit system, with views that
// draw nothing (there is no renderer here). WriteFile writes plain text in place of Rhino's IGES
// exporter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem
    {
        None = 0,
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Inches = 8,
        Feet = 9
    }

    public class RhinoDoc
    {
        public RhinoDoc(UnitSystem units, IEnumerable<Point3d> objects)
        {
            ModelUnitSystem = units;
            Objects = new List<Point3d>(objects);
            Views = new Rhino.DocObjects.Tables.ViewTable(4);
        }

        public static RhinoDoc ActiveDoc { get; set; }

        public UnitSystem ModelUnitSystem { get; private set; }
        public List<Point3d> Objects { get; private set; }
        public Rhino.DocObjects.Tables.ViewTable Views { get; private set; }
        public bool Modified { get; set; }
        public string Name { get; private set; }
        public string Path { get; private set; }

        private static double MetersPerUnit(UnitSystem units)
        {
            switch (units)
            {
                case UnitSystem.Millimeters: return 0.001;
                case UnitSystem.Centimeters: return 0.01;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                default: return 1.0;
            }
        }

        public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
        {
            if (scale)
            {
                double factor = MetersPerUnit(ModelUnitSystem) / MetersPerUnit(newUnitSystem);
                Objects = Objects.ConvertAll(p => new Point3d(p.X * factor, p.Y * factor, p.Z * factor));
            }
            ModelUnitSystem = newUnitSystem;
            Modified = true;
        }

        /// <summary>
        /// The options argument is ignored, and the format does not follow the path's extension as
        /// Rhino's exporter choice does. Every path gets the same text: a units line, then one
        /// x,y,z line per point in invariant culture.
        /// </summary>
        public bool WriteFile(string path, Rhino.FileIO.FileWriteOptions options)
        {
            var lines = new List<string> { "units " + Rhino.UI.Localization.UnitSystemName(ModelUnitSystem, false, false, false) };
            foreach (var p in Objects)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", p.X, p.Y, p.Z));
            }
            try
            {
                File.WriteAllLines(path, lines);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool SaveAs(string path)
        {
            if (!WriteFile(path, null))
            {
                return false;
            }
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            Modified = false;
            return true;
        }

        public bool Save()
        {
            return SaveAs(Path);
        }
    }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}

namespace Rhino.FileIO
{
    public class FileWriteOptions
    {
        public bool WriteGeometryOnly { get; set; }
        public int FileVersion { get; set; }
        public bool WriteSelectedObjectsOnly { get; set; }
        public bool WriteUserData { get; set; }
        public bool SuppressDialogBoxes { get; set; }
    }
}

namespace Rhino.Display
{
    public class RhinoViewport
    {
        // Nothing is drawn here, so there is no extent to zoom to.
        public void ZoomExtents()
        {
        }
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ViewTable : List<Rhino.Display.RhinoView>
    {
        public ViewTable(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Add(new Rhino.Display.RhinoView());
            }
        }

        public Rhino.Display.RhinoView ActiveView => this[0];

        // Nothing is drawn here.
        public void Redraw()
        {
        }
    }
}
