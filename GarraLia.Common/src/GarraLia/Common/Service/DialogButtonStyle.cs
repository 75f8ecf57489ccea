/*
 * Choices for presenting a dialog button: primary, secondary or default.
 */
namespace GarraLia.Common.Service
{
    public enum DialogButtonStyle
    {
        PrimaryButton,
        SecondaryButton,
        Default,
    }
}
