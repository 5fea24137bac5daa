/*
 * Loads the MaterialDesign implicit-styles XAML from this assembly into a theme resource
 * dictionary, both on construction and on each base-class update request.
 */
using System;
using Xceed.Wpf.Themes.MaterialDesign;

namespace Xceed.Wpf.ListBox.Themes.MaterialDesign
{
    public class MaterialDesignResourceDictionary : ThemeResourceDictionary
    {
        public MaterialDesignResourceDictionary()
        {
          // A theme key that is already set is kept, and the toolkit key is copied only when it is
          // non-empty.
          if( string.IsNullOrEmpty( Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey ) && !string.IsNullOrEmpty( Xceed.Wpf.Toolkit.Licenser.LicenseKey ) )
          {
              Xceed.Wpf.Themes.MaterialDesign.Licenser.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
          }

          this.AssignSource();
        }

        protected override void UpdateResources()
        {
            this.AssignSource();
        }

        private void AssignSource()
        {
            string assemblyName = "Xceed.Wpf.ListBox.Themes.MaterialDesign";
            // Relative pack-style path: a leading slash, the assembly name, then ";component/" and
            // the XAML path inside that assembly.
            this.Source = new Uri( "/" + assemblyName + ";component/MaterialDesignTheme/MaterialDesignThemeImplicitStyles.xaml", UriKind.Relative );
        }
    }

}
