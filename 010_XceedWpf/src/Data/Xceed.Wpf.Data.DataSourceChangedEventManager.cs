/*
 * Single-instance weak event manager for the DataSourceChanged event of INotifyDataSourceChanged
 * sources. The static AddListener and RemoveListener forward to the base manager's protected
 * methods. StartListening and StopListening attach and detach this manager's handler on a source,
 * and each raised event is handed back to the base through DeliverEvent.
 */
using Xceed.Wpf.Data.Utils;

namespace Xceed.Wpf.Data
{
    internal class DataSourceChangedEventManager : SLWeakEventManager
    {
        #region PROPERTIES

        static private DataSourceChangedEventManager Instance;

        #endregion
        #region CONSTRUCTORS

        /// <summary>
        /// Creates the one instance and registers it with SetCurrentManager under this type, before
        /// any static method can use Instance.
        /// </summary>
        static DataSourceChangedEventManager() 
        {
            if( Instance == null )
            {
                Instance = new DataSourceChangedEventManager();
                DataSourceChangedEventManager.SetCurrentManager( typeof( DataSourceChangedEventManager ), Instance );
            }
        }

        private DataSourceChangedEventManager()
            : base()
        {
        }

        #endregion 

        #region STATIC METHODS

        static public void AddListener( INotifyDataSourceChanged source, ISLWeakEventListener listener )
        {
            Instance.AddListenerProtected( source, listener );
        }

        static public void RemoveListener( INotifyDataSourceChanged source, ISLWeakEventListener listener )
        {
            Instance.RemoveListenerProtected( source, listener );
        }

        #endregion 

        #region MANAGER INTERFACE IMPLEMENTATION

        protected override void StartListening( object source )
        {
            ( (INotifyDataSourceChanged)source).DataSourceChanged += this.OnDataSourceChanged;
        }

        protected override void StopListening( object source )
        {
            ( (INotifyDataSourceChanged)source ).DataSourceChanged -= this.OnDataSourceChanged;
        }

        #endregion 

        #region HANDLERS

        /// <summary>
        /// Delivers through the shared instance, which is the same object this handler belongs to.
        /// </summary>
        private void OnDataSourceChanged( object sender, DataSourceChangedEventArgs e )
        {
            Instance.DeliverEvent( sender, e );
        }

        #endregion 

   }
}
