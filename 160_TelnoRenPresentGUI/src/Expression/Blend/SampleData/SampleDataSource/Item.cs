/*
 * Bindable sample record holding a text value and an image; each setter raises PropertyChanged
 * only when the new value differs from the stored one.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Expression.Blend.SampleData.SampleDataSource
{
    internal class Item : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        private string _Property1 = string.Empty;
        public string Property1
        {
            get
            {
                return this._Property1;
            }

            set
            {
                // This equality check stops a change notification, and any binding refresh, when
                // the same string is assigned again.
                if (this._Property1 != value)
                {
                    this._Property1 = value;
                    this.OnPropertyChanged("Property1");
                }
            }
        }
        
        private ImageSource _Property2;
        public ImageSource Property2
        {
            get
            {
                return this._Property2;
            }

            set
            {
                // Compares references, so an equal but distinct ImageSource instance still raises
                // a notification.
                if (this._Property2 != value)
                {
                    this._Property2 = value;
                    this.OnPropertyChanged("Property2");
                }
            }
        }

    }
}
