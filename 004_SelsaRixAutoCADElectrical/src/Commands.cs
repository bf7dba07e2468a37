/*
 * Registers the AutoCAD commands that the ribbon buttons send. LOCATE, BOM, GENERATE_PART_NUMBERS
 * and SETTINGS each create a fresh ACadExtractor and hand the work to it, so nothing is kept
 * between calls. UPDATE builds an updater whose callback quits AutoCAD, and it downloads only when
 * a version newer than the running add-in is reported.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.Importer;
using SelsaRix.GarmeTia;
using System;
using System.IO;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SelsaRix.AutoCADElectrical
{
    public class Commands
    {
		[CommandMethod("LOCATE")]
		public void Locate()
		{
			ACadExtractor acad = new ACadExtractor();
			acad.Locate();
		}

		[CommandMethod("BOM")]
		public void ExportBOM()
		{
            ACadExtractor acad = new ACadExtractor();
            acad.ExportBOM();
		}

		[CommandMethod("GENERATE_PART_NUMBERS")]
		public void GeneratePartNumbers()
		{
			ACadExtractor acad = new ACadExtractor();
			acad.GeneratePartNumbers();
		}

        [CommandMethod("SETTINGS")]
        public void Settings()
        {
            ACadExtractor acad = new ACadExtractor();
            acad.Settings();
        }

		[CommandMethod("UPDATE")]
		public void UpdateAddIn()
		{
            // quit autocad, download update and launch self extractor
            AutoCADElectricalConfigurationStore config = new AutoCADElectricalConfigurationStore();
			// Unlike the ribbon's updater, this one is given a callback that sends "quit " to the
			// active document with echo turned on.
			AddinUpdater addinUpdaterUpadte = new AddinUpdater(config.ApiUrl, "AutoCADElectrical", () =>
			{
				// make sure that AutoCAD is disconnected from the add-in so an update can run
				Application.DocumentManager.MdiActiveDocument.SendStringToExecute("quit ", true, false, true);
			},
            "_SelsaRixExtractor_AddIn.msi");

			Version addInVersion = new Version(Utils.GetExtractorVersion());
			if (addinUpdaterUpadte.AddinHasUpdates(addInVersion))
			{
				// The download goes into the folder that holds the configuration file.
				addinUpdaterUpadte.DownloadNewVersion(Path.GetDirectoryName(config.ConfigurationFullFilePath), "AutoCADElectrical");
			}
		}
	}
}
