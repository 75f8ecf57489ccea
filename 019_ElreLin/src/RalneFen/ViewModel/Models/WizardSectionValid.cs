using System.Windows;
using GarroTia.Common;
using GarroTia.Common.Utils.Progress;
using GarroTia.Customizing;
using GarroTia.Logging;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.Utils;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.Data.SaveSets;
using GarroTia.ViewModel.Common.Data.SaveSets.Rules;
using RalneFen.ViewModel.Models;
using Microsoft.Win32;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.ViewModel.Common.Tools;
using GarroTia.Common.Utils.Collections;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace RalneFen.ViewModel.Models
{
    /// <summary>
    /// Wizard steps for creating a backup set. Complete is the last value.
    /// </summary>
    public enum WizardSectionValid { SaveSetName, FileSelection, StorageType, Planification, AdvancedOptions, Complete }
    
}
