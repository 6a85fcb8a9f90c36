/*
 * Fills an AppModel from the package description that sits beside an add-in's main DLL. The
 * package XML is looked for in the DLL's folder and then in its parent folder, and is then
 * deserialized. The component whose id is read from AppId.txt supplies parameters such as the
 * GUID, ribbon tab, version, menu class and icon. Problems are reported by publishing
 * ErrorOccuredEvent through the event aggregator rather than by throwing, and the app is returned
 * in every case. ReadAppsMenuSettings reads the same files but returns only the ids and ribbon tab
 * names.
 */
using Ac.Logging;
using Ac.Products;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Services.Utils;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ValtaLor.T4RDock.Services
{
    public class ReadAppFromDtx
    {
        private IEventAggregator _eventAggregator;

        public ReadAppFromDtx(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Returns the same app instance, changed only when the package was found and parsed. When
        /// no package loaded and the last path tried does not exist, it publishes an install error
        /// naming that path and the app (or its assembly name if the name is blank). When the file
        /// exists but could not be parsed, nothing is published. A missing DLL leaves the app
        /// untouched and raises no event.
        /// </summary>
        public AppModel ReadApp(AppModel app, string fullPathToMainDll)
        {   
            try
            {
                if (File.Exists(fullPathToMainDll))
                {                    
                    string errorFile = string.Empty;
                    Package package = Load(fullPathToMainDll, out errorFile);

                    if (package != null)
                    {
                        ReadAppInternal(ref app, package, fullPathToMainDll);
                    }
                    else if (!string.IsNullOrWhiteSpace(errorFile))
                    {
                        if (!File.Exists(errorFile))
						{
                            string appName = app.Name;
                            if (string.IsNullOrWhiteSpace(appName) == true)
                            {
                                appName = app.AssemblyName;
                            }
                            _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
							{
								Message = string.Format(MuiHelper.TranslateText("messageDataFileNotFound",
									"Application's \"{0}\" install error.\nData file \"{1}\" was not found."), appName, errorFile)
							});
							return app;
						}
                    }
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message)
                });
            }

            return app;
        }

        /// <summary>
        /// Copies component parameters onto app. AppGuid, AppShortName and Status are set only when
        /// the package gives a non-empty value, the ribbon tab only when app has none yet, and the
        /// panel name falls back to app.Name. ClassName, IconLocation, the version and the paths
        /// are always overwritten. Any exception, such as a missing AppId.txt, publishes
        /// ErrorOccuredEvent and keeps the fields already set.
        /// </summary>
        private void ReadAppInternal(ref AppModel app, Package package, string fullPathToAddinDll)
        {
            try
            {


                if (package != null)
                {
                    string revitAddinPath = Path.GetDirectoryName(fullPathToAddinDll);
                    string txtAppId = File.ReadAllText(Path.Combine(revitAddinPath, "AppId.txt"));
                    // The id file may end with a line break and carry a //PS_RL marker in upper or
                    // lower case; both are removed so the text matches a component id exactly.
                    txtAppId = txtAppId.Replace(Environment.NewLine, "");
                    txtAppId = txtAppId.Replace("//PS_RL", "");
                    txtAppId = txtAppId.Replace("//ps_rl", "");

                    Component currentComponent = package.Components.GetComponent(txtAppId);

                    // When no component has that id, app is left unchanged.
                    if (currentComponent != null)
                    {
                        if (DtxPackageUtils.GetParameterFromComponent(currentComponent, "AppGuid") != String.Empty)
                        {
                            app.Guid = DtxPackageUtils.GetParameterFromComponent(currentComponent, "AppGuid");
                        }

                        app.AppConfigLocation = revitAddinPath;

                        if (DtxPackageUtils.GetParameterFromComponent(currentComponent, "AppShortName") != string.Empty)
                        {
                            app.AppShortName = DtxPackageUtils.GetParameterFromComponent(currentComponent, "AppShortName");
                        }

                        if (DtxPackageUtils.GetParameterFromComponent(currentComponent, "Status") != string.Empty)
                        {
                            app.Status = DtxPackageUtils.GetParameterFromComponent(currentComponent, "Status");
                        }

                        if (string.IsNullOrWhiteSpace(app.RevitToolbarTabName))
                        {
                            app.RevitToolbarTabName = DtxPackageUtils.GetParameterFromComponent(currentComponent, "RibbonTabName");
                        }

                        if (string.IsNullOrWhiteSpace(app.RevitToolbarPanelName))
                        {
                            app.RevitToolbarPanelName = app.Name;
                        }

                        app.Version = currentComponent.Definition.VersionMajor + "." + currentComponent.VersionMinor + "." + currentComponent.VersionBuild + ".0";

                        app.RevitVersion = "20" + currentComponent.Definition.VersionMajor.ToString();

                        app.AssemblyLocation = fullPathToAddinDll;
                        // When the parameter is missing this becomes an empty string, which makes
                        // DockableMenuLoader.LoadMenus skip menu creation.
                        app.ClassName = DtxPackageUtils.GetParameterFromComponent(currentComponent, "DocableMenuClass");
						// With no DocableIcon parameter, Path.Combine with an empty string yields
						// just the add-in folder.
						app.IconLocation = Path.Combine(revitAddinPath, DtxPackageUtils.GetParameterFromComponent(currentComponent, "DocableIcon"));
                        app.AssemblyName = Path.GetFileName(fullPathToAddinDll);

						string strAppCommercialType = DtxPackageUtils.GetParameterFromComponent(currentComponent, "AppCommercialType");
                        if (!string.IsNullOrWhiteSpace(strAppCommercialType))
						{
                            AppCommercialType appCommercialType = AppCommercialType.Free;
                            // A value that does not parse keeps the app's current commercial type.
                            if (Enum.TryParse<AppCommercialType>(strAppCommercialType, out appCommercialType))
                            {
                                app.AppCommerceType = appCommercialType;
                            }
						}

                    }
                }
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs()
                {
                    Message = string.Format(MuiHelper.TranslateText("messageUnexpectedError", "Unexpected error occurred:\n{0}"), ex.Message)
                });
            }
        }

        /// <summary>
        /// Tries the package file in the DLL's folder, then in its parent folder. fileName holds
        /// the last path tried, so after two failures it names the parent-folder path, which
        /// ReadApp reports as missing.
        /// </summary>
        private static Package Load(string assemblyLocation, out string fileName)
        {
            string dir = Path.GetDirectoryName(assemblyLocation);
            fileName = Path.Combine(dir, Package.FileName);

            Package package = LoadFromFile(fileName);
            if (package == null)
            {
                string newDir = Path.GetDirectoryName(dir);
                fileName = Path.Combine(newDir, Package.FileName);
                package = LoadFromFile(fileName);
            }

            return package;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be opened or deserialized; the details
        /// go only to CommonMemLog. DTD processing is ignored and no resolver is set, so the XML
        /// cannot pull in external entities.
        /// </summary>
        private static Package LoadFromFile(string filename)
        {
            CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load('" + filename + "').");

            Package p = null;
            try
            {
                XmlSerializer s = new XmlSerializer(typeof(Package));
                if (File.Exists(filename))
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        try
                        {
                            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                            using (XmlReader reader = XmlReader.Create(fs, settings))
                            {
                                p = s.Deserialize(reader) as Package;
                            }
                            if (p != null)
                            {
                                p.LoadedFromFile = filename;
                                CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() loaded '" + p.ToString() + "'");
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() error deserializing file.");
                            CommonMemLog.WriteLine(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonMemLog.WriteLine(typeof(Package).ToString() + ".Load() error opening file.");
                CommonMemLog.WriteLine(ex.ToString());
            }

            return p;
        }

        /// <summary>
        /// Returns three strings: the component's definition id, the package-level RibbonTabName
        /// and the component-level RibbonTabName; either tab name is empty when not set. A missing
        /// file, an unknown id or any exception yields an empty list, so callers must check the
        /// count before indexing.
        /// </summary>
        public List<string> ReadAppsMenuSettings(string fullPathToMainDll)
        {
            List<string> returnStringList = new List<string>();
            try
            {
                if (File.Exists(fullPathToMainDll))
                {
                    string errorFile = string.Empty;
                    Package package = Load(fullPathToMainDll, out errorFile);

                    if (package != null)
                    {
                        // Same AppId.txt cleanup as in ReadAppInternal.
                        string txtAppId = File.ReadAllText(Path.Combine(Path.GetDirectoryName(fullPathToMainDll), "AppId.txt"));
                        txtAppId = txtAppId.Replace(Environment.NewLine, "");
                        txtAppId = txtAppId.Replace("//PS_RL", "");
                        txtAppId = txtAppId.Replace("//ps_rl", "");

                        Component currentComponent = package.Components.GetComponent(txtAppId);
                        if (currentComponent != null)
                        {
                            returnStringList.Add(currentComponent.Definition.Id);

                            returnStringList.Add(DtxPackageUtils.GetParameterFromPackage(package, "RibbonTabName"));
                            returnStringList.Add(DtxPackageUtils.GetParameterFromComponent(currentComponent, "RibbonTabName"));
                        }
                    }
                }
            }
            catch
            {
            } 
            
            return returnStringList;
        }
    }
}
