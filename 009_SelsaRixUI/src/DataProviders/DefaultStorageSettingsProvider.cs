/*
 * Picks a fixed, ordered list of controls by name out of a supplied collection and gives each a
 * grid cell, filling each row left to right before moving to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRix.UI.DataProviders
{
    public class DefaultStorageSettingsProvider : ICloudStorageSettingsProvider
    {
        private readonly List<string> controlNames = new List<string>()
        {
            "chbSendCADFiles", "chbSendPDFFiles", "cbSendPdf", "chbSendDrawings", "chbSendStepFiles"
        };

        public IEnumerable<ControlInfo> GetStorageSettings(IEnumerable<Control> allControls, int totalColumns)
        {
            var index = 0;
            var result = new List<ControlInfo>();
            foreach (var controlName in controlNames)
            {
                // Cells follow list position even when a control is missing, so absent controls
                // leave gaps. For example, with 2 columns the fifth name gets column 0, row 2.
                // totalColumns must be positive.
                int columnIndex = index % totalColumns;
                int rowIndex = index / totalColumns;
                index++;

                // The name match is exact and case-sensitive, and the first match wins.
                var currentControl = allControls.FirstOrDefault(c => c.Name.Equals(controlName));
                if (currentControl != null)
                {
                    result.Add(new ControlInfo(currentControl, columnIndex, rowIndex));
                }
            }

            return result;
        }
    }
}
