/*
 * The stages of a restore in declared order, from choosing a save set to Complete; the default
 * underlying values run from 0 to 3.
 */
using System.Windows;
using GarroTia.Common;
using GarroTia.Common.Properties;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.SaveSetModel;

namespace RalneFen.ViewModel.Models
{
    public enum RestoreStep
    {
        SaveSetSelection,
        FileSelection,
        RestoreLocation,
        Complete
    }
}
