/*
 * Creates one server-side "Takeoff" view for each uploaded catalog and records each outcome in the
 * shared upload status list. RunCommand matches the catalog files in that list to catalogs on the
 * server. For each match it loads the inventory document, checks through ValidateCatalogView that
 * the document has geometric rows sharing one filter value, and skips views that already exist. It
 * then builds the column list and posts the view with an equality filter. Every status change
 * happens under the inherited internalLocker and is followed by the saveDataStatus callback, and
 * IsCompleted is set however the run ends.
 */
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.Command;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.GarmeTia.Models.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public class CommandViews : CommandMetadata
    {
        /// <summary>
        /// This is the shared upload status list. Its entries are read and changed under
        /// internalLocker, like every other access to it in this class.
        /// </summary>
        private readonly UploadDataStatus dataStatus;
        public CommandViews(SelsaRixWebService api,
            UploadConfiguration configuration,
            UploadDataStatus dataStatus,
            Action saveDataStatusProvider) : base(api, configuration, saveDataStatusProvider)
        {
            this.dataStatus = dataStatus;
        }

        public override void RunCommand()
        {
            // When view generation is off or no filter column name is configured, nothing is
            // created and the command reports completion at once.
            if (!configuration.viewsGeneration || string.IsNullOrEmpty(configuration.viewColumnFilter))
            {
                IsCompleted = true;
                return;
            }

            try
            {
                // Fetched once before the loop, so every catalog below is compared against the
                // same list of existing views.
                var allExistingViews = api.GetViews();
                // Can be null when the default view has no "Quantity" column; the view is then
                // built without it.
                var quantityColumn = api.GetDefaultBomView().Columns.FirstOrDefault(property => property.Name.Equals("Quantity"))
                    as ViewColumn;

                // Copied under the lock so that the matching below works on a snapshot rather than
                // on the live list.
                var allDataCatalogs = new List<UploadDataInfo>();
                // This method is running on the different thread, so, here we need a lock
                lock (internalLocker)
                {
                    allDataCatalogs.AddRange(dataStatus.data.Where(c => c.type == DataType.Catalog));
                }
                var receivedCatalogIds = new List<SelsaRix.GarmeTia.Models.SelsaRixGraph.GraphNode>(api.GetCatalogList(false));
                // A server catalog is processed when some catalog entry's file name, without
                // ".json", equals its name. For example, an entry named "Doors.json" matches
                // catalog "Doors" and yields the view "Doors Takeoff".
                receivedCatalogIds.Where(catalog => allDataCatalogs.Any(
                    dataCatalog => new System.IO.FileInfo(dataCatalog.name).Name.Replace(".json", string.Empty)
                        .Equals(catalog.Name))
                ).ToList().ForEach(catalog =>
                {
                    // A return inside this lambda only ends the current catalog, so after
                    // cancellation each remaining catalog is skipped in turn.
                    if (MetadataUploader.IsCancelled) return;
                    var viewName = catalog.Name + " Takeoff";
                    UploadDataInfo dataView;
                    lock (internalLocker)
                    {
                        // The view entry is found by the derived name and marked InProgress, which
                        // also keeps it out of the leftover rejection at the end.
                        dataView = dataStatus.data.FirstOrDefault(v =>
                            v.name.Equals(viewName) && v.type == DataType.View);
                        dataView.state = DataStatus.InProgress;
                        dataView.dateAdded = DateTime.Now.Ticks;
                        saveDataStatus?.Invoke();
                    }

                    try
                    {
                        var viewColumns = new List<ViewColumn>();
                        var catalogDocument = api.GetInventoryDocument(catalog.Id, false);
                        string columnFilterValue;
                        // Rejects catalogs that have no geometric rows, lack the configured filter
                        // column, or whose geometric rows hold more than one filter value.
                        if (!ValidateCatalogView(catalogDocument, out columnFilterValue))
                        {
                            lock (internalLocker)
                            {
                                dataView.state = DataStatus.Rejected;
                                dataView.toolTip = "The expected View won't be valid";
                                dataView.dateAdded = DateTime.Now.Ticks;
                                saveDataStatus?.Invoke();
                            }

                            Log.Info($"CommandViews. ImportViews(). {viewName} import was cancelled. It's not valid.");
                            return;
                        }
                        // An existing view counts as a match if it has the same name, or if its
                        // first filter already selects the same value.
                        var existingImage = allExistingViews?.FirstOrDefault(existingV =>
                            existingV.Name.Equals(viewName) ||
                            existingV.GetViewFilterModel(existingV.Filter?.Keys.FirstOrDefault())?.FilterValue.Equals(columnFilterValue) == true);
                        if (existingImage is ViewStructure)
                        {
                            lock (internalLocker)
                            {
                                // The status entry takes the existing view's name, which can
                                // differ from the derived name when the match was made by filter
                                // value.
                                dataView.name = existingImage.Name;
                                dataView.state = DataStatus.Exists;
                                dataView.toolTip = "This View already exists in the server";
                                dataView.dateAdded = DateTime.Now.Ticks;
                                saveDataStatus?.Invoke();
                            }

                            Log.Info($"CommandViews. ImportViews(). {viewName} view already exists.");
                            return;
                        }

                        // Columns are copied in the document's order, and the Quantity column,
                        // when present, is inserted right after the first catalog column.
                        catalogDocument.Columns.Select(columnPair => columnPair.Value).ToList().ForEach(catalogColumn =>
                        {
                            if (viewColumns.Count == 1 && quantityColumn != null)
                            {
                                viewColumns.Add(quantityColumn);
                            }

                            viewColumns.Add(new ViewColumn()
                            {
                                Name = catalogColumn.Name,
                                Id = catalogColumn.PropRef,
                                PropertyId = catalogColumn.PropRef,
                                Datatype = catalogColumn.DataType
                            });

                        });
                        // Datatype "I" marks the image column. For example, catalog columns A, B,
                        // Img give A, Quantity, B, Img, so the index is 3 and the move below
                        // yields A, Img, Quantity, B.
                        var thumbnailIndex = viewColumns.IndexOf(viewColumns.FirstOrDefault(column => column.Datatype.Equals("I")));
                        if (thumbnailIndex == -1)
                        {
                            lock (internalLocker)
                            {
                                dataView.state = DataStatus.Rejected;
                                dataView.toolTip = "There is no Thumbnail column presented in the View";
                                dataView.dateAdded = DateTime.Now.Ticks;
                                saveDataStatus?.Invoke();
                            }
                            Log.Info($"CommandViews. ImportViews(). {viewName} import was cancelled. There is no image column presented.");
                            return;
                        }

                        // To show only property name in the view, but not the category too, the thumbnail should be on the 2nd place
                        var image = viewColumns[thumbnailIndex];
                        viewColumns.RemoveAt(thumbnailIndex);
                        viewColumns.Insert(1, image);

                        // The filter targets the PropertyId of the column whose name equals the
                        // configured filter name. If no column has that name, the view is
                        // rejected.
                        var columnFilterPath = viewColumns.FirstOrDefault(column => column.Name.Equals(configuration.viewColumnFilter))?.PropertyId;
                        if (string.IsNullOrEmpty(columnFilterPath))
                        {
                            lock (internalLocker)
                            {
                                dataView.state = DataStatus.Rejected;
                                dataView.toolTip = "There is no filter column presented in the View";
                                dataView.dateAdded = DateTime.Now.Ticks;
                                saveDataStatus?.Invoke();
                            }
                            Log.Info($"CommandViews. ImportViews(). {viewName} import was cancelled. View filter is not valid.");
                            return;
                        }

                        // The view filters on that property with type "eq" and the single value
                        // found by validation.
                        var newView = new ViewTemplate()
                        {
                            Name = viewName,
                            Columns = viewColumns,
                            Filter = new Dictionary<string, ViewFilterModel>()
                            {
                            { columnFilterPath, new ViewFilterModel()
                                {
                                    FilterType = "eq",
                                    FilterValue = columnFilterValue
                                }
                            }}
                        };
                        // A null result or an empty Id counts as a failure.
                        var importResult = api.CreateView(newView)?.Id;
                        if (!string.IsNullOrEmpty(importResult))
                        {
                            dataView.state = DataStatus.Created;
                            dataView.toolTip = "Success";
                        }
                        else
                        {
                            dataView.state = DataStatus.Failed;
                            dataView.toolTip = "Error message: this view can't be generated";
                            Log.Warn($"CommandViews. ImportViews(). {viewName} import was failed.");
                        }
                        lock (internalLocker)
                        {
                            dataView.dateAdded = DateTime.Now.Ticks;
                            saveDataStatus?.Invoke();
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception for one catalog marks only that view as Failed, and the
                        // loop goes on with the next catalog.
                        lock (internalLocker)
                        {
                            dataView.state = DataStatus.Failed;
                            dataView.toolTip = CommandMessages.CommandFailedWithMessage(e.Message);
                            dataView.dateAdded = DateTime.Now.Ticks;
                            saveDataStatus?.Invoke();
                        }
                        Log.Warn($"CommandViews. ImportViews(). {viewName} import was failed. {e.Message}");
                    }
                });
                // View entries still at the enum's default state were not reached by any catalog
                // above, so they are rejected as having no catalog.
                var remainingDataViews = new List<UploadDataInfo>();

                lock (internalLocker)
                {
                    remainingDataViews.AddRange(dataStatus.data.Where(v => v.type == DataType.View &&
                        v.state == default(DataStatus)));
                }

                remainingDataViews.ForEach(remainingDataView =>
                {
                    lock (internalLocker)
                    {
                        remainingDataView.state = DataStatus.Rejected;
                        remainingDataView.toolTip = "There is no catalog specified for the View";
                        remainingDataView.dateAdded = DateTime.Now.Ticks;
                        saveDataStatus?.Invoke();
                    }
                });

            }
            catch (Exception e)
            {
                // Errors outside the per-catalog handler, such as a failed server call before the
                // loop, are logged and end the run. The finally block still marks the command
                // completed.
                Log.Error($"CommandViews. RunCommand. Exception message: {e.Message}");
            }
            finally
            {
                IsCompleted = true;
            }
        }

        public override void ExtractRemainingData(IReadOnlyList<DocumentResult> allImportedDocuments)
        {

        }

        /// <summary>
        /// This method checks can be generated the view or not
        /// </summary>
        /// <param name="filterValue">Filter value for the presented column. The filter for the View can be generated from one value.</param>
        private bool ValidateCatalogView(SelsaRixDocument inventoryDocument, out string filterValue)
        {
            // Set up front so that the early false returns below leave the out value empty.
            filterValue = string.Empty;

            // We need to valudate only geometrical parts!
            var geometryParts = inventoryDocument.ReferenceData?
                .Where(rd => rd.Value?.GeometricalPartNumbers != null)
                .ToDictionary(rd => rd.Key, rd => rd.Value.GeometricalPartNumbers);
            if (geometryParts == null || geometryParts.Count == 0)
            {
                return false;
            }
            // This filter (column) should exist in the catalog
            var propertyFilter = inventoryDocument.Columns.FirstOrDefault(columnPair =>
                columnPair.Value.Name.Equals(configuration.viewColumnFilter));
            // FirstOrDefault returns a default pair when no column has the configured name, so
            // equality with a new default pair means the column is missing.
            if(propertyFilter.Equals(new KeyValuePair<string, Column>()))
            {
                //The expected filter is not presented
                return false;
            }

            // The filter should have a common value in a catalog. Can be generated view only from one filter value
            var dataFilterValue = new List<string>();
            // Collects distinct non-empty filter values from geometric rows only. For example,
            // values X, X, Y give [X, Y], stop the scan and return false. Values X, empty, X give
            // [X] and return true with filterValue X.
            foreach (var datapair in inventoryDocument.Data)
            {
                var rowId = datapair.Key;
                if (geometryParts.TryGetValue(rowId, out var geometricalNumbers))
                {
                    // A row without the filter key yields a default pair with a null value, so it
                    // is skipped.
                    var cellValue = datapair.Value.FirstOrDefault(rowPair => propertyFilter.Key.Equals(rowPair.Key));
                    var propFilterValue = cellValue.Value;
                    if (!string.IsNullOrEmpty(propFilterValue))
                    {
                        if (!dataFilterValue.Contains(propFilterValue))
                        {
                            filterValue = propFilterValue;
                            dataFilterValue.Add(filterValue);
                        }
                        if (dataFilterValue.Count > 1)
                        {
                            break;
                        }
                    }
                }
            }
            return dataFilterValue.Count == 1;
        }

        public override void DisposeResources()
        {
            // Clearing the callback turns every later saveDataStatus?.Invoke into a no-op.
            saveDataStatus = null;
        }

        protected override void OnEventCompleted(List<DocumentResult> documentResults)
        {

        }
    }
}
