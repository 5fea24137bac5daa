/*
 * Lists the two view kinds, Stack and Library.
 */
namespace TelnoRen.ViewModel.General
{
    public enum ViewType
    {
        Stack,
        Library
    }
}
