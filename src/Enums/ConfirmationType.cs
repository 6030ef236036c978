/*
 * Lists confirmation kinds; exiting without saving is the only one.
 */
namespace wellevia.Enums
{
    public enum ConfirmationType
    {
        ExitWithoutSave
    }
}
