/*
 * Maps a backup report to an icon from the application's resources for WPF binding. The
 * ReportInfoData state picks one of four icon families, and the converter parameter picks the size
 * suffix. The lookup goes to Application.Current.Resources, and any exception during selection or
 * lookup yields null instead of an icon.
 */
using System;
using System.Windows;
using System.Windows.Data;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ViewModel.Common.DashboardView;

namespace GarroTia.ViewModel.Common.DashboardView {
    /// <summary>
    /// Converts a ReportInfoData to the icon resource of its backup state
    /// </summary>
    public class BackupStateToPicConverter : IValueConverter
    {
        /// <summary>
        /// returns the icon resource; the parameter "small" selects the small size
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is lower-cased, so "Small" and "SMALL" both select the 26 variant. A
            // null parameter leaves this empty and picks the unsuffixed name.
            var resizeMode = string.Empty;
            if (parameter != null)
            {
                resizeMode = parameter.ToString().ToLower();
            }
            var mapName = string.Empty; 
            var reportInfoData = value as ReportInfoData;
            try
            {
                // A missing value and the result NoFilesScanned both give the exclamation icon; the
                // remaining checks run in order, so Succeeded takes priority over Error.
                if (reportInfoData == null || (reportInfoData.ReportInfo != null && reportInfoData.ReportInfo.Result == ReportResult.NoFilesScanned))
                {
                    if (string.IsNullOrEmpty(resizeMode))
                    {
                        mapName = "icon_exclamation"; 
                    }
                    else
                    {
                        // Any non-empty parameter other than "small" falls through to the 60
                        // variant. For example, "large" gives icon_exclamation_60.
                        mapName = (resizeMode == "small") ? "icon_exclamation_26" : "icon_exclamation_60";
                    }
                }
                else if (reportInfoData.Succeeded)
                {
                    if (string.IsNullOrEmpty(resizeMode))
                    {
                        mapName = "icon_ok"; 
                    }
                    else
                    {
                        mapName = (resizeMode == "small") ? "icon_ok_26" : "icon_ok_60";
                    }
                }
                else if (reportInfoData.Error)
                {
                    if (string.IsNullOrEmpty(resizeMode))
                    {
                        mapName = "icon_nok2";
                    }
                    else
                    {
                        mapName = (resizeMode == "small") ? "icon_nok2_26" : "icon_nok2_60";
                    }
                }
                else
                {   
                    // Data that is neither Succeeded nor Error ends here and gets the warning
                    // icon.
                    if (string.IsNullOrEmpty(resizeMode))
                    {
                        mapName = "icon_ok_warning"; 
                    }
                    else
                    {
                        mapName = (resizeMode == "small") ? "icon_ok_warning_26" : "icon_ok_warning_60";
                    }
                }
                // The resource is looked up only after a name has been chosen, and each of the
                // four branches assigns one.
                return System.Windows.Application.Current.Resources[mapName];
            }
            catch
            {
                return null; 
            }
        }

        /// <summary>
        /// unused
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }//End of class
}//End of namespace
