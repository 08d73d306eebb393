/*
 * Merges resource dictionaries into the application's resources when the application object is
 * created. It adds icon and control styles from the WpfCore assembly, then the MahApps.Metro
 * colors, fonts, blue accent and light base theme. A FileLoadException on any dictionary is logged
 * and ends the merging, so the dictionaries after the failing one are not added.
 */
using System;
using System.Runtime.CompilerServices;
using SylaRa.Core.Logging;
using System.Windows;

namespace SylaRa.WpfCore.ApplicationFrame
{
    public class BaseApplication : Application
    {
        protected BaseApplication()
        {
            try
            {
                // Merged dictionaries are searched from the last added back to the first, so on a
                // duplicate key the later entry wins.
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Resources/Icons.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Controls/Basic/VectorImage.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Controls/Basic/InlineEditTextBox.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Controls/Basic/VectorButton.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/WpfCore;component/Resources/Icons.xaml") });

                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Colors.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Accents/Blue.xaml") });
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseLight.xaml") });
            }
            catch (System.IO.FileLoadException ex)
            {
                // Only FileLoadException is caught here; any other failure while loading a
                // dictionary leaves the constructor.
                Log.Exception(ex, "Unable to add item to merged dictionaries");
            }
        }
    }
}
