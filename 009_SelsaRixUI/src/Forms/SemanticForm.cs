/*
 * A dialog that edits one SemanticTemplate, chosen by source product, inside a ConfigurationModel.
 * The constructor works on a separate session template and fills a grid of parameter/synonym pairs
 * from its KeyWords and a checked list from its Properties. Edits change the session,
 * collectionOfRows (the full set of pair rows, which the search box filters into the grid) and
 * parametersForDeletion. Only Save runs SaveFormData, which rebuilds KeyWords from the rows,
 * stores the session in the configuration and invokes the optional save callback; Cancel closes
 * without doing so.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace SelsaRix.UI.Forms
{
    public partial class SemanticForm : Form
    {
        /// <summary>
        /// Optional callback supplied by the caller; SaveFormData invokes it last, after the
        /// configuration has been updated.
        /// </summary>
        private Action saveConfiguration;
        readonly long handle;
        readonly ConfigurationModel configuration;
        SemanticTemplate cadTemplateSession;
        List<string> cadList;
        /// <summary>
        /// Every pair row the form knows of, including rows hidden by the search filter; the grid
        /// shows this list or a filtered subset of the same row objects.
        /// </summary>
        List<DataGridViewRow> collectionOfRows = new List<DataGridViewRow>();
        /// <summary>
        /// Names currently checked in ParametersList; kept in step by the ItemCheck handler and
        /// cleared whenever the list is rebuilt.
        /// </summary>
        List<string> parametersForDeletion = new List<string>();

        private BindingList<string> parametersList;
        private BindingList<string> synonymsList;

        /// <summary>
        /// Loads the template whose SourceProduct equals sourceProduct, or starts an empty one, and
        /// sets the initial enabled state of the buttons.
        /// </summary>
        public SemanticForm(long handle, ConfigurationModel configuration, string sourceProduct, string title = "[SelsaRix]", Action saveConfigurationProvider = null)
        {
            InitializeComponent();
            this.handle = handle;
            this.configuration = configuration;
            // Once shown, removes any selection in the read-only info box and puts focus on the
            // save button.
            Shown += (o, e) => { txtInfo.Select(start: 0, length: 0); btnSaveConfig.Focus(); };

            Text = title + " - Parameters configuration";

            if (saveConfigurationProvider != null) { saveConfiguration += saveConfigurationProvider; }

            var savedTemplate = configuration.SemanticTemplates.FirstOrDefault(template => template.SourceProduct.Equals(sourceProduct));

            if (savedTemplate != null)
            {
                // The form edits a new template that is passed to SetInformation of the saved one,
                // not the saved instance itself.
                cadTemplateSession = new SemanticTemplate();
                savedTemplate.SetInformation(cadTemplateSession);
                // Sorted copy; assigning generalList also fills the checked list and both combo
                // boxes.
                generalList = cadTemplateSession.Properties.OrderBy(property => property).ToList();
                if (generalList.Count == 0) btnClearParameters.Enabled = false;
                foreach (var keyWord in cadTemplateSession.KeyWords)
                {
                    var key = keyWord.Key;
                    // One grid row per value, so a key with three values yields three rows with
                    // the same parameter text.
                    keyWord.Values.ForEach(value =>
                    {
                        var row = new DataGridViewRow();

                        var cell_1 = new DataGridViewTextBoxCell()
                        {
                            Value = key
                        };

                        var cell_2 = new DataGridViewTextBoxCell()
                        {
                            Value = value
                        };

                        row.Cells.Add(cell_1);
                        row.Cells.Add(cell_2);
                        collectionOfRows.Add(row);

                        dataGridView1.Rows.Add(row);
                    });
                }

                if (collectionOfRows.Count == 0)
                    btnRemoveLine.Enabled = false;
            }
            else
            {
                // No template exists yet, so generalList is never assigned here and stays null;
                // SaveFormData handles that case.
                cadTemplateSession = new SemanticTemplate() { SourceProduct = sourceProduct, Properties = new List<string>(), KeyWords = new List<KeyWord>() };
                btnRemoveLine.Enabled = false;
            }

            btnDelete.Enabled = false;
        }

        /// <summary>
        /// Assigning rebuilds the checked list and gives each combo its own BindingList over the
        /// same list, so choosing in one combo does not move the other; any checks in
        /// ParametersList are lost.
        /// </summary>
        private List<string> generalList
        {
            get { return cadList; }
            set
            {
                cadList = value;
                ParametersList.Items.Clear();
                ParametersList.Items.AddRange(cadList.ToArray());
                ParametersList.CheckOnClick = true;

                parametersList = new BindingList<string>(cadList);
                cbPropertiesParameter.DataSource = parametersList;

                synonymsList = new BindingList<string>(cadList);
                cbPropertiesSynonym.DataSource = synonymsList;
            }
        }
        #region Key-Value block

        /// <summary>
        /// Silently ignores empty text or a parameter equal to its synonym ignoring case, the same
        /// rules ValidatePair uses to enable the button.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            var part = cbPropertiesParameter.Text.Trim();
            var value = cbPropertiesSynonym.Text.Trim();

            if (string.IsNullOrEmpty(part) || string.IsNullOrEmpty(value)) return;

            if (part.ToLower().Equals(value.ToLower())) return;

            AddKeyValue(part, value);
        }

        /// <summary>
        /// Appends a pair to both collectionOfRows and the grid unless the grid already holds the
        /// same two strings in either order.
        /// </summary>
        private void AddKeyValue(string parameter, string synonym)
        {
            var separatorIndex = 0;
            var row = new DataGridViewRow();

            foreach (DataGridViewRow existingRow in dataGridView1.Rows)
            {
                var existingPart = existingRow.Cells[separatorIndex].Value as string;
                var existingValue = existingRow.Cells[separatorIndex + 1].Value as string;

                // Order- and case-insensitive comparison: with [Width-Breite] present, adding
                // [breite-width] is rejected.
                if (!string.IsNullOrEmpty(existingPart) && !string.IsNullOrEmpty(existingValue) &&
                    new HashSet<string>(new string[] { existingPart.ToLower(), existingValue.ToLower() }).SetEquals(new string[] { parameter.ToLower(), synonym.ToLower() }))
                {
                    txtEventAndWarning.Text = $"Pair [{parameter}-{synonym}] already exists. Remove it from configuration if you would like to make changes.";

                    return;
                }
            }

            var cell_1 = new DataGridViewTextBoxCell()
            {
                Value = parameter
            };

            var cell_2 = new DataGridViewTextBoxCell()
            {
                Value = synonym
            };

            row.Cells.Add(cell_1);
            row.Cells.Add(cell_2);
            collectionOfRows.Add(row);

            dataGridView1.Rows.Add(row);

            txtEventAndWarning.Text = $"Pair [{parameter}-{synonym}] has been added successfully.";
        }

        /// <summary>
        /// Enables Add only when both combos hold non-empty trimmed text that differs ignoring
        /// case; e.g. "Area" and "area" disable it.
        /// </summary>
        private void ValidatePair()
        {
            var partText = cbPropertiesParameter.Text.Trim();
            var valueText = cbPropertiesSynonym.Text.Trim();

            if (string.IsNullOrEmpty(partText) || string.IsNullOrEmpty(valueText))
            {
                btnAdd.Enabled = false;
                return;
            }

            if (partText.ToLower().Equals(valueText.ToLower()))
            {
                btnAdd.Enabled = false;
                return;
            }

            btnAdd.Enabled = true;
        }

        /// <summary>
        /// Both combos are wired to this handler and the next, so editing either one re-checks the
        /// pair.
        /// </summary>
        private void cbPropertiesParameter_SelectedValueChanged(object sender, EventArgs e)
        {
            ValidatePair();
        }

        private void cbPropertiesParameter_TextChanged(object sender, EventArgs e)
        {
            ValidatePair();
        }

        #endregion

        #region Search key
        /// <summary>
        /// Filters the grid by a case-insensitive substring of the parameter column; e.g. "wid"
        /// keeps a "Width" row.
        /// </summary>
        private void txbProperty_TextChanged(object sender, EventArgs e)
        {
            var request = txtProperty.Text.Trim();

            // An empty search restores every row, but only when the grid is currently showing a
            // subset.
            if (string.IsNullOrEmpty(request) && dataGridView1.Rows.Count != collectionOfRows.Count)
            {
                dataGridView1.Rows.Clear();
                collectionOfRows.ForEach(rowItem => dataGridView1.Rows.Add(rowItem) );
                return;
            }

            var filteredList = collectionOfRows.Where(row =>
            {
                var credCode = row.Cells[0].Value as string;
                if (string.IsNullOrEmpty(credCode)) return false;

                return credCode.ToLower().Contains(request.ToLower());
            }).ToList();

            // When nothing matches, the grid keeps its previous contents instead of going empty.
            if (filteredList != null && filteredList.Count != 0)
            {
                dataGridView1.Rows.Clear();
                filteredList.ForEach(rowItem => dataGridView1.Rows.Add(rowItem));
            }
            
        }
        #endregion

        #region Remove line block
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // The grid's placeholder new row cannot be removed, so clicking it disables the
            // button.
            btnRemoveLine.Enabled = e.RowIndex != dataGridView1.NewRowIndex;
        }

        private void btnRemoveLine_Click(object sender, EventArgs e)
        {
            if (collectionOfRows.Count == 0) return;

            var collectionOfRowsIndex = new List<int>();

            // Several selected cells may lie in the same row, hence Distinct below; header (-1)
            // and placeholder rows are skipped.
            foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
            {
                var rowIndex = cell.RowIndex;
                if (rowIndex < 0 || rowIndex == dataGridView1.NewRowIndex)
                    continue;

                collectionOfRowsIndex.Add(rowIndex);
            }

            // Rows are resolved before any removal, because removing a row shifts the indexes of
            // those after it.
            var rowList = collectionOfRowsIndex.Distinct().Select(i => dataGridView1.Rows[i]).ToList();
            
            rowList.ForEach(row =>
            {
                var key = row.Cells[0].Value as string;
                if(!string.IsNullOrEmpty(key))
                {
                    // Removes every KeyWord with exactly this key from the session; other rows
                    // with the same key stay in collectionOfRows and are written back by
                    // SaveFormData.
                    cadTemplateSession.KeyWords.RemoveAll(keyWord => keyWord.Key.Equals(key));
                }

                collectionOfRows.Remove(row);
                dataGridView1.Rows.Remove(row);
            });

            if (rowList.Count == 0) return;

            // After removal the grid may move the selection to another row; the button stays
            // enabled only if that row is a real one.
            if (dataGridView1.SelectedCells.Count == 0)
            {
                btnRemoveLine.Enabled = false;
                return;
            }

            var rowIndexFromSelectedCell = dataGridView1.SelectedCells[0].RowIndex;

            if (rowIndexFromSelectedCell < 0 || rowIndexFromSelectedCell == dataGridView1.NewRowIndex)
            {
                btnRemoveLine.Enabled = false;
                return;
            }

            btnRemoveLine.Enabled = true;

        }

        #endregion

        /// <summary>
        /// Empties the pairs in the form and in the session template; the stored configuration
        /// changes only on save.
        /// </summary>
        private void btnClearAll_Click(object sender, EventArgs e)
        {
            collectionOfRows.Clear();
            dataGridView1.Rows.Clear();
            btnRemoveLine.Enabled = false;
            cadTemplateSession.KeyWords.Clear();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (parametersForDeletion.Count == 0) return;

            // Except also drops duplicate names. Reassigning generalList rebuilds the list, which
            // clears all checks, so the pending deletions are cleared to match.
            cadTemplateSession.Properties = cadTemplateSession.Properties.Except(parametersForDeletion).ToList();
            generalList = cadTemplateSession.Properties.ToList();
            parametersForDeletion.Clear();
            btnDelete.Enabled = false;
            if (cadTemplateSession.Properties.Count == 0) btnClearParameters.Enabled = false;
        }

        /// <summary>
        /// Replaces the list with a new empty one, so the combos lose their items too.
        /// </summary>
        private void btnClearParameters_Click(object sender, EventArgs e)
        {
            generalList = new List<string>();
            cadTemplateSession.Properties.Clear();
            parametersForDeletion.Clear();
            btnDelete.Enabled = false;
            btnClearParameters.Enabled = false;
        }

        /// <summary>
        /// NewValue is the state the item is about to take, so the deletion list is updated before
        /// the check shows.
        /// </summary>
        private void RevitParametersList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The handler detaches itself while it runs and reattaches at the end.
            ParametersList.ItemCheck -= new System.Windows.Forms.ItemCheckEventHandler(RevitParametersList_ItemCheck);
            string item = (string)ParametersList.Items[e.Index];

            if (e.NewValue == CheckState.Checked)
            {
                parametersForDeletion.Add(item);
            }
            else
            {
                parametersForDeletion.Remove(item);
            }

            btnDelete.Enabled = parametersForDeletion.Count != 0;
            ParametersList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(RevitParametersList_ItemCheck);
        }

        #region Saving methods
        /// <summary>
        /// Rebuilds the session's Properties and KeyWords from the form, then merges the session
        /// into the configuration.
        /// </summary>
        private void SaveFormData()
        {
            // generalList is null when the form started without a saved template, giving an empty
            // property list.
            cadTemplateSession.Properties = generalList?.ToList() ?? new List<string>();

            var newKeyWords = new Dictionary<string, List<string>>();

            // Union compares rows by reference, so rows in both the master list and the grid are
            // read once; rows with an empty cell, such as the placeholder row, are skipped.
            foreach (DataGridViewRow row in collectionOfRows.Union(dataGridView1.Rows.Cast<DataGridViewRow>()))
            {
                var key = row.Cells[0].Value as string;

                var value = row.Cells[1].Value as string;

                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) continue;

                if (newKeyWords.ContainsKey(key)) { newKeyWords[key].Add(value); continue; }

                // Keys differing only in case are merged under the first spelling met: rows
                // (Width,A) and (width,B) give Width -> [A, B].
                if (newKeyWords.Any(keyWords => keyWords.Key.ToLower().Equals(key.ToLower())))
                { newKeyWords[newKeyWords.FirstOrDefault(keyWords => keyWords.Key.ToLower().Equals(key.ToLower())).Key].Add(value); }
                else { newKeyWords.Add(key, new List<string>() { value }); }
            }

            foreach (var keyValue in newKeyWords)
            {
                // An existing KeyWord with exactly this key has its values replaced; otherwise a
                // new one is added. KeyWords with no rows left are kept as they are.
                if (!cadTemplateSession.KeyWords.Any(keyWords => keyWords.Key.Equals(keyValue.Key)))
                {
                    cadTemplateSession.KeyWords.Add(new KeyWord()
                    {
                        Key = keyValue.Key,
                        Values = keyValue.Value,
                    });
                }
                else
                {
                    cadTemplateSession.KeyWords.FirstOrDefault(keyW => keyW.Key.Equals(keyValue.Key)).Values = keyValue.Value;
                }
            }

            var savedTemplate = configuration.SemanticTemplates.FirstOrDefault(template => template.SourceProduct.Equals(cadTemplateSession.SourceProduct));

            // First save for this source product adds the session object itself; otherwise the
            // session is passed to SetInformation with the stored template.
            if (savedTemplate == null)
            {
                configuration.SemanticTemplates.Add(cadTemplateSession);
            }
            else
            {
                cadTemplateSession.SetInformation(savedTemplate);
            }

            saveConfiguration?.Invoke();
        }

        #endregion

        /// <summary>
        /// Save then close; Cancel below closes without calling SaveFormData.
        /// </summary>
        private void btnSaveConfig_Click(object sender, EventArgs e)
        {
            SaveFormData();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
