using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Microsoft.Win32;

namespace RhinoTdynWindTunnel
{
    public class TdynWindTunnelCommand : Rhino.Commands.Command
    {
        public string WindTunnelUrlEng = "https://www.windtunnel-vendor.example/wt_download";
        public string WindTunnelUrlSpa = "https://www.windtunnel-vendor.example/wt_es_download";

        public TdynWindTunnelCommand()
        {
            Instance = this;
            PlugInLoadTime = Rhino.PlugIns.PlugInLoadTime.AtStartup;
        }

        ///<summary>The only instance of this command.</summary>
        public static TdynWindTunnelCommand Instance { get; private set; }
        public static Rhino.PlugIns.PlugInLoadTime PlugInLoadTime { get; private set; }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "TdynWindTunnel";

        /// <summary>
        /// Steps run in a fixed order: resolve the language, find the simulator, then convert
        /// units, export IGES and launch. Each step runs only if the previous one returned Success,
        /// so a cancel at any dialog stops the chain and is returned to Rhino.
        /// </summary>
        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Obtener idioma actual y establecer 
            string strLan = ManageLanguage();
            string ig_file_name = string.Empty;
            // The simulator expects metres. Units are converted before export so the IGES file is
            // written in metres.
            UnitSystem required_units = UnitSystem.Meters;
            Rhino.Commands.Result rc = Rhino.Commands.Result.Success;

            // Mirar si está TdynWindTunnel en el registro (support para idioma español e inglés)
            string strWindTunnelEXE = GetWindTunnelPathfromRegister();
            // An empty path means no registry entry was found. In that case only the download
            // offer is made, and nothing is exported.
            if (strWindTunnelEXE == string.Empty)
            {
                // No está registrado TdynWindTunnel, descargar
                string url = WindTunnelUrlEng;
                // Only the exact culture name "es-ES" selects the Spanish page, and every other
                // language gets the English one.
                if(strLan == "es-ES")
                {
                    url = WindTunnelUrlSpa;
                }
                rc = DownloadTdynWindTunnel(url);
            }
            else
            {
                // TdynWindTunnel registrado

                // Chequear unidades de la geometría actual
                if (required_units != UnitSystem.None)
                {
                    rc = CheckConvertGeometryUnits(doc, required_units);
                }

                // Exportamos todos los objetos a IGES
                if (rc == Rhino.Commands.Result.Success)
                {
                    rc = ExportAllGeometryIGES(doc, ref ig_file_name);
                }

                // Llamamos a TdynWindTunnel.exe
                if(rc == Rhino.Commands.Result.Success)
                { 
                    rc = ExecuteTdynWindTunnel(ig_file_name, strWindTunnelEXE);
                }
            }
            return rc;
        }

        /// <summary>
        /// Sets the thread's UI culture from Rhino's language setting so Properties.strings lookups
        /// resolve in that language. Returns the culture name, such as "es-ES", for choosing the
        /// download page.
        /// </summary>
        private String ManageLanguage()
        {
            int lang = Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier;
            var culture = new System.Globalization.CultureInfo(lang);

            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(lang);

            return culture.Name;
        }

        /// <summary>
        /// Returns Success whether or not the user accepts, so declining the download is not
        /// reported to Rhino as a cancel.
        /// </summary>
        private Rhino.Commands.Result DownloadTdynWindTunnel(string url)
        {
            ShowMessageResult rcYesNo = Dialogs.ShowMessage(Properties.strings.AskingDownloadWindTunnel, EnglishName, ShowMessageButton.OKCancel, ShowMessageIcon.Exclamation);
            if (rcYesNo == ShowMessageResult.OK)
            {
                // Opens the URL with the shell's default handler, normally the web browser.
                System.Diagnostics.Process.Start(url);
            }

            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// When the model is already in the required units, nothing is asked or changed.
        /// </summary>
        private Rhino.Commands.Result CheckConvertGeometryUnits(RhinoDoc doc, UnitSystem required_units)
        {
            UnitSystem US_model = doc.ModelUnitSystem;
            string modelUnits = Rhino.UI.Localization.UnitSystemName(US_model, false, false, false);
            string requiredUnits = Rhino.UI.Localization.UnitSystemName(required_units, false, false, false);

            if (required_units != US_model)
            {
                var strMessage = string.Format(Properties.strings.AskingUnitsConversion, requiredUnits, modelUnits, System.Environment.NewLine);
                var rc = Dialogs.ShowMessage(strMessage, EnglishName, ShowMessageButton.OKCancel, ShowMessageIcon.Exclamation);
                if (rc == ShowMessageResult.Cancel)
                {
                    // Mensaje de cancelación del proceso por el user
                    RhinoApp.WriteLine(string.Format(Properties.strings.CommandCancel, EnglishName));
                    // Cancel stops RunCommand before any export, and the model is left in its
                    // original units.
                    return Rhino.Commands.Result.Cancel;
                }

                // Ajuste de unidades
                doc.AdjustModelUnitSystem(required_units, true);

                // Zoom para nuevas unidades sino parecera que la geometría ha desaparecido
                ZoomExtentsAllViews();

                // Redibujamos todas las vistas ojo con restore dialogs
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

                RhinoApp.WriteLine(string.Format(Properties.strings.GeometryConvertedRequiredUnits, requiredUnits));
            }

            return Rhino.Commands.Result.Success;
        }

        // Zoom all views
        private void ZoomExtentsAllViews()
        {
            //Get the active view
            var activeView = RhinoDoc.ActiveDoc.Views.ActiveView;

            // Zoom extents on the actual view
            activeView.ActiveViewport.ZoomExtents();

            // Zoom extents on another views
            foreach (var view in RhinoDoc.ActiveDoc.Views)
            {
                // Already done in active view
                if (view == activeView) continue;

                view.ActiveViewport.ZoomExtents();
            }
        }

        private Rhino.Commands.Result SaveGeometryRhino(RhinoDoc doc, ref string ig_file_name)
        {
            // No esta modificada la geometría no necesitamos guardarla
            if (doc.Modified == true)
            {
                RhinoApp.WriteLine(Properties.strings.SaveRhino);

                // Documento --> nuevo
                // El documento nuevo puede estar vacio.
                // Preguntaremos como quiere guardarlo
                if (doc.Name == null || doc.Name == string.Empty)
                {
                    ig_file_name = string.Empty;
                    // Mediante un dialogo nos dice la ruta y el nombre del archivo a exportar
                    var fileDialog = new Rhino.UI.SaveFileDialog();
                    fileDialog.Filter = "Modelos 3D de Rhino 7 (*.3dm)|*.3dm";
                    if (fileDialog.ShowSaveDialog())
                    {
                        ig_file_name = fileDialog.FileName;
                    }
                    else
                    {
                        // Mensaje de cancelación del proceso por el user
                        RhinoApp.WriteLine(string.Format(Properties.strings.CommandCancel, EnglishName));
                        return Rhino.Commands.Result.Cancel;
                    }

                    // Guardamos con nuevo nombre y localización
                    if (doc.SaveAs(ig_file_name) == true)
                    {
                        RhinoApp.WriteLine(string.Format(Properties.strings.SaveRhinoFileOk, ig_file_name));
                        return Rhino.Commands.Result.Success;
                    }
                    else
                    {
                        RhinoApp.WriteLine(string.Format(Properties.strings.CommandCancel, EnglishName));
                        return Rhino.Commands.Result.Cancel;
                    }
                }

                doc.Save();
                ig_file_name = doc.Path;
                RhinoApp.WriteLine(Properties.strings.SaveRhinoOk);
            }
            else
            {
                ig_file_name = doc.Path;
            }

            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Always asks for the target file, so ig_file_name is empty on cancel and the chosen path
        /// on success.
        /// </summary>
        private Rhino.Commands.Result ExportAllGeometryIGES(RhinoDoc doc, ref string ig_file_name)
        {

            RhinoApp.WriteLine(Properties.strings.GeometryExportIGES);

            ig_file_name = string.Empty;

            // Mediante un dialogo nos dice la ruta y el nombre del archivo a exportar
            var fileDialog = new Rhino.UI.SaveFileDialog();
            fileDialog.Filter = "IGES Files (*.igs)|*.igs";
            if (fileDialog.ShowSaveDialog())
            {
                ig_file_name = fileDialog.FileName;
            }
            else
            {
                // Mensaje de cancelación del proceso por el user
                RhinoApp.WriteLine(string.Format(Properties.strings.CommandCancel, EnglishName));
                return Rhino.Commands.Result.Cancel;
            }

            // Opciones de escritura - exportamos toda la geometría
            var writeOptions = new Rhino.FileIO.FileWriteOptions();
            writeOptions.WriteGeometryOnly = true;
            writeOptions.FileVersion = 4;
            // Writes every object in the document, not just the current selection.
            writeOptions.WriteSelectedObjectsOnly = false;
            writeOptions.WriteUserData = false;
            // Suppresses the IGES exporter's own options dialog so the write runs without further
            // prompts.
            writeOptions.SuppressDialogBoxes = true;

            // Exportamos el archivo iges
            if (doc.WriteFile(ig_file_name, writeOptions))
            {
                RhinoApp.WriteLine(string.Format(Properties.strings.GeometryExportIGESFile, ig_file_name));
                return Rhino.Commands.Result.Success;
            }
            else
            {
                // Mensaje de cancelación del proceso por el user
                RhinoApp.WriteLine(string.Format(Properties.strings.CommandCancel, EnglishName));
                return Rhino.Commands.Result.Cancel;
            }
        }

        /// <summary>
        /// Blocks Rhino until the simulator process exits. The command completes only after the
        /// simulator is closed.
        /// </summary>
        private Rhino.Commands.Result ExecuteTdynWindTunnel(string iges_file_name, string tdyn_windtunnel_exePath)
        {
            // Ejecutamos TdynWindTunnel sincrono
            RhinoApp.WriteLine(Properties.strings.CallingTdynWindTunnel);
            
            var proc = new System.Diagnostics.ProcessStartInfo(tdyn_windtunnel_exePath);
            proc.Arguments = "";
            if (iges_file_name != string.Empty)
            {
                // The path is wrapped in braces so that paths containing spaces reach the
                // simulator as a single argument.
                proc.Arguments += " -import {" + iges_file_name + "}";
            }
            var tdynWindTunnelExe = new System.Diagnostics.Process
            {
                StartInfo = proc
            };
            tdynWindTunnelExe.Start();
            tdynWindTunnelExe.WaitForExit();
            tdynWindTunnelExe.Dispose();

            RhinoApp.WriteLine(Properties.strings.TdynWindTunnelCalled);

            return Rhino.Commands.Result.Success;
        }

        /// <summary>
        /// Returns the full path of wt.exe inside the newest registered WindTunnel install folder,
        /// or an empty string when none is registered.
        /// </summary>
        private string GetWindTunnelPathfromRegister()
        {
            // Buscamos a partir de SOFTWARE/Compass
            string progpath = FindProgPathfromRegister("SOFTWARE\\Compass", "WindTunnel", "");

            // Agregamos wt.exe
            if (progpath != string.Empty)
            {
                progpath += "\\wt.exe";
            }

            return progpath;
        }

        // Buscamos en el registro la ultima versión instalada de un programa
        // Devolvemos la carpeta raiz del programa
        private string FindProgPathfromRegister(string parentpath, string sel_progname, string sel_progver)
        {
            string path = "";
            RegistryKey progKey, mainKey, latestKey;
            List<int> sp_version, latest_version = new List<int>();

            List<RegistryKey> rkeys = new List<RegistryKey>();
            // OpenSubKey returns null when the key is absent, so either entry may be null and is
            // skipped below.
            rkeys.Add(Registry.CurrentUser.OpenSubKey(parentpath));
            rkeys.Add(Registry.LocalMachine.OpenSubKey(parentpath));
            progKey = null;
            latestKey = null;

            for (int i = 0; i < rkeys.Count; i++)
            {
                mainKey = rkeys[i];
                if (mainKey != null)
                {
                    // Buscamos el 1r parent
                    // Podria haber otras apps hermanas con el mismo prefix a las que hay que filtrar
                    // Ej WindTunnel y WindTunnelCFD
                    foreach (string progname in mainKey.GetSubKeyNames())
                    {
                        // Only the key named sel_progname is searched, ignoring case as registry
                        // names do.
                        if (string.Equals(progname, sel_progname, StringComparison.OrdinalIgnoreCase))
                        {
                            progKey = mainKey.OpenSubKey(progname);

                            // Ahora buscamos la versión mas nueva instalada
                            foreach (string progversion in progKey.GetSubKeyNames())
                            {
                                sp_version = GetVersion(progversion);

                                // Almacenamos la 1a
                                if (latest_version.Count == 0)
                                {
                                    latest_version = sp_version;
                                    latestKey = progKey.OpenSubKey(progversion);
                                }
                                else
                                    if (CompareLists(sp_version, latest_version) > 0)
                                {
                                    latestKey.Close();
                                    latest_version = sp_version;
                                    latestKey = progKey.OpenSubKey(progversion);
                                }
                            }
                            progKey.Close();
                        }
                    }

                    // Camino de SP encontrado
                    if (latestKey != null)
                    {
                        path = (string)latestKey.GetValue("InstallPath", "");
                    }
                }

                // Ya hemos salido en el 1r ciclo, en el global o en el usuario
                if (path != string.Empty)
                {
                    break;
                }
            }
            latestKey?.Close();
            rkeys.ForEach(key => key?.Close());
            return path;
        }

        /// <summary>
        /// Turns a registry version name into a list of integers for CompareLists. Leading
        /// non-digits are skipped. Each number ends at any non-digit character. A plain release
        /// gets a trailing 0, and a beta gets -1 followed by its beta number. Examples: "1.22"
        /// gives [1,22,0], "10.25b" gives [10,25,-1,1], and "2.1-beta3" gives [2,1,-1,3]. An empty
        /// or digit-free name gives [0]. Digit runs longer than int can hold make int.Parse throw.
        /// </summary>
        private List<int> GetVersion(string text)
        {
            // Numeros que extraemos de la versión
            var p = new List<int>();

            // Extraemos los numeros buscando . y/o -
            // Los numeros validos son 1.22 1b 10.25b -1.1c
            // b --> es del -1 1
            // Principio de la string hasta empezar a buscar numeros
            int cpos = 0;
            char c = text.Length > 0 ? text[cpos] : '\0';
            var len = text.Length;
            while (!Char.IsDigit(c) && cpos < len) { cpos++; c = cpos < len ? text[cpos] : '\0'; }
            string strVersion = "";
            bool bversion = false;

            // Parse numbers
            bool beta = true;
            while (cpos < len)
            {
                // Digit
                if (Char.IsDigit(c) == true)
                {
                    strVersion += c;
                    bversion = true;

                    // Letter
                    // Almacenamos el número
                }
                else
                {
                    // 1r punto o segundo
                    if (!bversion)
                    {
                        break;
                    }
                    else
                    {
                        p.Add(int.Parse(strVersion));
                        bversion = false;

                        strVersion = "";
                    }

                    // Beta mehh
                    if (c == 'b')
                    {
                        p.Add(-1);
                        p.Add(1);
                        beta = false;
                    }
                    else if (c == '-')
                    {
                        cpos++;
                        c = cpos < len ? text[cpos] : '\0';
                        string strbetabuffer = "";
                        while (cpos < len && strbetabuffer.Length < 4)
                        {
                            strbetabuffer += c;

                            cpos++;
                            c = cpos < len ? text[cpos] : '\0';
                        }
                        // Only the exact text "beta" after '-' counts. Anything else ends parsing
                        // with the numbers read so far and, since beta is still set, a trailing 0.
                        if (strbetabuffer != "beta") break;

                        p.Add(-1);
                        beta = false;
                        // Reads only the single number after "beta". The break after this loop
                        // ignores the rest of the name, and the last digits are added after the
                        // outer loop.
                        while (cpos < len)
                        {
                            // Read numbers
                            if (Char.IsDigit(c))
                            {
                                strVersion += c;
                                bversion = true;

                                // Letters
                            }
                            else
                            {
                                if (!bversion)
                                {
                                    break;
                                }
                                p.Add(int.Parse(strVersion));
                                bversion = false;

                                strVersion = "";
                                break;
                            }
                            cpos++;
                            c = cpos < len ? text[cpos] : '\0';
                        }
                        break;
                    }
                }

                cpos++;
                c = cpos < len ? text[cpos] : '\0';
            }
            if (bversion) p.Add(int.Parse(strVersion));
            if (beta) p.Add(0);

            return p;
        }

        /// <summary>
        /// Orders version lists. The values are compared pairwise over the common length, and the
        /// list length decides only when one list is the start of the other. So [1,2,0] beats
        /// [1,2,-1,3], a release over a beta of the same numbers, and [10,25,0] beats [2,1,-1,3].
        /// </summary>
        private int CompareLists(List<int> a, List<int> b)
        {
            for (var i = 0; i < Math.Min(a.Count, b.Count); i++)
            {
                if (a[i] < b[i])
                {
                    return -1;
                }
                else if (a[i] > b[i])
                {
                    return 1;
                }
            }

            return a.Count.CompareTo(b.Count);
        }
    }
}
