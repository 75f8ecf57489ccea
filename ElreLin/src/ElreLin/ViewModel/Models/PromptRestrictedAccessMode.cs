/*
 * Picks the restricted-access prompt's task; ProtectionChangeViewModel sets four values.
 */
namespace ElreLin.ViewModel.Models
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
