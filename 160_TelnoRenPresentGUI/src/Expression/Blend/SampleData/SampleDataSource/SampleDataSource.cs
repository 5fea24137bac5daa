using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Expression.Blend.SampleData.SampleDataSource
{
    /// <summary>
    /// Design-time data; loads its XAML only when that resource is in the assembly.
    /// </summary>
    internal class SampleDataSource : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// SampleDataSource initializes with placeholder data rather than live production data so that sample data is provided at design-time.
        /// </summary>
        public SampleDataSource()
        {
            // Failures are swallowed so a missing sample resource never stops construction.
            try
            {
                Uri resourceUri = new Uri("/TelnoRen.Present.GUI;component/SampleData/SampleDataSource/SampleDataSource.xaml", UriKind.Relative);
                if(System.Windows.Application.GetResourceStream(resourceUri) != null) System.Windows.Application.LoadComponent(this, resourceUri);
            }
            catch (Exception)
            {
                //Do nothing. Most likely the sample data isn't loaded as a MergedDictionary.
            }
        }

        private ItemCollection _Collection = new ItemCollection();
        public ItemCollection Collection
        {
            get
            {
                return this._Collection;
            }
        }
    }

}
