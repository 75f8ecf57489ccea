/*
 * Selects which form the restricted-access prompt takes; ProtectionChangeViewModel sets Create,
 * Desactivate, ModifyEmail and ModifyPassword.
 */
using GarroTia.Common.Service;
using GarroTia.Common;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.ViewModel.Common;
using GarroTia.RemotingSharedLib.Business;

namespace RalneFen.ViewModel.Models
{
    public enum PromptRestrictedAccessMode
    {
        Create,
        Desactivate,
        ModifyPassword,
        ModifyEmail,
        CreateAlert
    }
}
