/*
 * Edits a part-number pattern made of a prefix, a separator, a numeric sequence start, end and
 * step, and a suffix, and reports bad sequence input through INotifyDataErrorInfo.
 * UpdateCatalogInfo chooses where the values come from. Built-in defaults are used when no catalog
 * is chosen, when the catalog is not found, or when it does not number parts automatically.
 * Otherwise the values come from the catalog's stored JSON pattern. Every value goes through the
 * property setters, so the three sequence fields are checked whether they are loaded or typed, and
 * the shared error dictionary drives HasErrors, AllErrors and AllowExit.
 */
using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    public class PartNumberFormatViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly MainWindowViewModel vm;
        private string prefix;
        private string separator;
        private string seqEnd;
        private string seqStart;
        private string seqStep;
        private string suffix;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #region Properties

        public string Prefix
        {
            get => prefix;
            set
            {
                prefix = value;
                OnPropertyChanged(nameof(Prefix));
            }
        }
        public string Separator
        {
            get => separator;
            set
            {
                separator = value;
                OnPropertyChanged(nameof(Separator));
            }
        }
        /// <summary>
        /// The text is stored first and validated after, so an invalid value is kept and shown with
        /// its error instead of being rejected.
        /// </summary>
        public string SeqEnd
        {
            get => seqEnd;
            set
            {
                seqEnd = value;
                ValidateSequence(nameof(SeqEnd), "End Range", value);
                OnPropertyChanged(nameof(SeqEnd));
            }
        }
        public string SeqStart
        {
            get => seqStart;
            set
            {
                seqStart = value;
                ValidateSequence(nameof(SeqStart), "Start Range", value);
                OnPropertyChanged(nameof(SeqStart));
            }
        }
        public string SeqStep
        {
            get => seqStep;
            set
            {
                seqStep = value;
                ValidateSequence(nameof(SeqStep), "Step", value);
                OnPropertyChanged(nameof(SeqStep));
            }
        }
        public string Suffix
        {
            get => suffix;
            set
            {
                suffix = value;
                OnPropertyChanged(nameof(Suffix));
            }
        }
        /// <summary>
        /// A new list is built on each read; the empty entry allows a pattern with no separator.
        /// </summary>
        public List<string> Separators => new List<string>() { "", "-", "." };

        /// <summary>
        /// True while any sequence field holds non-empty text that int.TryParse rejects; AllowExit
        /// then refuses to leave the page.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;
        /// <summary>
        /// Flattens the messages of all fields; ValidateSequence raises a change for this property
        /// on every validation so bindings re-read it.
        /// </summary>
        public IEnumerable<string> AllErrors => _errors.Values.SelectMany(e => e);

        /// <summary>
        /// Builds a fresh PartNumberPattern from the current strings on each read, including
        /// sequence text that is currently invalid; nothing here checks HasErrors.
        /// </summary>
        public PartNumberPattern Pattern => new PartNumberPattern
        {
            Prefix = Prefix,
            Separator = Separator,
            SeqEnd = SeqEnd,
            SeqStart = SeqStart,
            SeqStep = SeqStep,
            Suffix = Suffix
        };
        /// <summary>
        /// Maps a property name to its messages; a key exists only while that property is invalid,
        /// because ClearError removes it.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        /// Plain auto-property with no change notification, so the methods that set it raise
        /// PropertyChanged for it themselves.
        /// </summary>
        public bool PartNumberPatternEnabled { get; set; } = true;
        #endregion

        #region Contructors

        /// <summary>
        /// Only this constructor fills in defaults; the other one leaves every pattern field null
        /// until UpdateCatalogInfo runs.
        /// </summary>
        public PartNumberFormatViewModel()
        {
            AssignDefaultValueForPartNumberPattern();
        }

        /// <summary>
        /// The stored main view model supplies CatalogsService, which UpdateCatalogInfo
        /// dereferences for any non-empty catalog id.
        /// </summary>
        public PartNumberFormatViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        #endregion

        #region Methods

        public override void Activate(ViewModelData viewModelData)
        {
            
        }

        public override bool SaveViewModelData()
        {
            return true;
        }

        public override bool AllowExit()
        {
            return !HasErrors;
        }

        /// <summary>
        /// node.Value carries the catalog id; an empty or null id means no catalog, so the defaults
        /// are shown.
        /// </summary>
        public void UpdateCatalogInfo(NameValuePair<string> node)
        {
            var catGuid = node.Value;

            if (String.IsNullOrEmpty(catGuid))
            {
                AssignDefaultValueForPartNumberPattern();

                return;
            }

            var catalog = vm.CatalogsService.GetCatalogInfo(catGuid);

            if (catalog == null)
            {
                AssignDefaultValueForPartNumberPattern();
            }
            else if(!catalog.AutoPartNumbers)
            {
                AssignDefaultValueForPartNumberPattern();
            }
            else
            {
                // In this branch AutoPartNumbers is true, so PartNumberPatternEnabled becomes
                // false while the catalog's own pattern is loaded.
                PartNumberPatternEnabled = !catalog.AutoPartNumbers;
                OnPropertyChanged(nameof(PartNumberPatternEnabled));
                AssignPartNumberPattern(catalog.PartNumberPattern?.ToString());
            }
        }

        /// <summary>
        /// A null or empty string leaves the current values untouched; any exception during parsing
        /// or assignment is swallowed, keeping whatever had been assigned before it.
        /// </summary>
        private void AssignPartNumberPattern(string partNumberPattern)
        {
            if (string.IsNullOrEmpty(partNumberPattern))
            {
                return;
            }

            try
            {
                var pattern = JsonConvert.DeserializeObject<PartNumberPattern>(partNumberPattern);
                Prefix = pattern?.Prefix ?? string.Empty;
                Separator = pattern.Separator ?? string.Empty;
                SeqEnd = pattern.SeqEnd ?? string.Empty;
                SeqStart = pattern.SeqStart ?? string.Empty;
                SeqStep = pattern.SeqStep ?? string.Empty;
                Suffix = pattern.Suffix ?? string.Empty;
            }
            catch { }
        }

        private void AssignDefaultValueForPartNumberPattern()
        {
            // The three sequence strings all parse as integers, so these assignments also clear
            // any earlier sequence errors.
            Prefix = "SW";
            Separator = "-";
            SeqEnd = "9999";
            SeqStart = "1000";
            SeqStep = "1";
            Suffix = "";
            PartNumberPatternEnabled = true;
            OnPropertyChanged(nameof(PartNumberPatternEnabled));
        }

        private void ValidateSequence(string propName, string displayPropName, string propValue)
        {
            // Null or empty passes, so a field may be left blank; "12a" and "99999999999" (beyond
            // the int range) fail TryParse and record an error, while "-5" passes.
            if (!int.TryParse(propValue, out var sqeNumber) && !string.IsNullOrEmpty(propValue))
            {
                SetError(propName, $"{displayPropName} value can only be a number.");
            }
            else
            {
                ClearError(propName);
            }

            // Raised on every call, even when the error state did not change.
            OnPropertyChanged(nameof(AllErrors));
        }

        /// <summary>
        /// Returns the live message list for an invalid property, or null for a valid, unknown or
        /// null name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName != null && _errors.ContainsKey(propertyName))
            {
                return _errors[propertyName];
            }

            return null;
        }

        /// <summary>
        /// Keeps exactly one message per property by clearing before adding, and raises
        /// ErrorsChanged on every call even when the message is the same.
        /// </summary>
        private void SetError(string propertyName, string error)
        {
            if (!_errors.ContainsKey(propertyName))
            {
                _errors[propertyName] = new List<string>();
            }

            _errors[propertyName].Clear();
            _errors[propertyName].Add(error);

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ErrorsChanged fires only when an entry was actually removed, so revalidating a field
        /// that is already valid raises nothing.
        /// </summary>
        private void ClearError(string propertyName)
        {
            if (_errors.Remove(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
