using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRix.UI.Models
{
    /// <summary>
    /// Own implementation of BindingSource with filtering over a string list
    /// </summary>
    public class CustomBindingSource : BindingSource
    {
        /// <summary>
        /// Every edit goes to this list first; the bound DataSource is only a copy rebuilt from it,
        /// so the list is the source of truth.
        /// </summary>
        private readonly IList<string> _originalDataSource;
        public override bool SupportsFiltering => true;

        public override string Filter
        {
            get { return base.Filter; }
            set
            {
                // Setting the filter rebuilds the copy, because the base filter has no effect on a
                // plain string list.
                base.Filter = value;
                BindDataSource();
            }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="dataSource">Source data (input)</param>
        public CustomBindingSource(IList<string> dataSource)
        {
            _originalDataSource = dataSource;
            BindDataSource();
        }

        /// <summary>
        /// Adding value to list
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override int Add(object value)
        {
            // The string cast throws for any other item type, before either list changes.
            _originalDataSource.Add((string)value);
            return base.Add(value);
        }

        /// <summary>
        /// Removing value from list
        /// </summary>
        /// <param name="value"></param>
        public override void Remove(object value)
        {
            _originalDataSource.Remove((string)value);
            base.Remove(value);
        }

        /// <summary>
        /// Removing value from list by index
        /// </summary>
        /// <param name="index"></param>
        public override void RemoveAt(int index)
        {
            // The index refers to the filtered view, so the value is looked up here and removed by
            // value from the original list.
            var originalValue = this[index];
            Remove(originalValue);
        }

        /// <summary>
        /// Inserting value to list
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public override void Insert(int index, object value)
        {
            // The same index is used in both lists, so with a filter set the item can land at a
            // different place in the original list.
            _originalDataSource.Insert(index, (string)value);
            base.Insert(index, value);
        }

        /// <summary>
        /// Checking whether iten (value) in list or not
        /// </summary>
        /// <param name="value">value for checking</param>
        /// <returns></returns>
        public override bool Contains(object value)
        {
            // Matches ignore case and culture, unlike the base comparison, and look at the whole
            // original list rather than the filtered view.
            var sameText = _originalDataSource
                .FirstOrDefault(p => string.Equals(p, (string)value, 
                    System.StringComparison.CurrentCultureIgnoreCase));
            return sameText != null;
        }

        /// <summary>
        /// Clearing source list
        /// </summary>
        public override void Clear()
        {
            _originalDataSource.Clear();
            base.Clear();
        }

        /// <summary>
        /// Binding source data to list (display)
        /// </summary>
        private void BindDataSource()
        {
            if (string.IsNullOrEmpty(Filter))
            {
                // A null or empty filter binds a copy of all items.
                DataSource = _originalDataSource.ToList();
                return;
            }

            // This is a substring match, so "bolt" keeps "Anchor Bolt".
            DataSource = _originalDataSource.Where(item =>
                item.IndexOf(Filter, System.StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
        }
    }
}
