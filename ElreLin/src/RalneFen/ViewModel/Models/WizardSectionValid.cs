/*
 * Declares WizardSectionValid, whose six members run from SaveSetName to Complete and, having no
 * explicit values, number 0 to 5 in declaration order.
 */
using System.Windows;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Data.SaveSets;
using RalneFen.ViewModel.Models;
using Microsoft.Win32;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.Common.Utils.Collections;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace RalneFen.ViewModel.Models
{
    public enum WizardSectionValid { SaveSetName, FileSelection, StorageType, Planification, AdvancedOptions, Complete }
    
}
