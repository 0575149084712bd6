/*
 * Declares a one-method, parameterless contract that platform code implements; no implementation
 * appears here.
 */
namespace ElneVik.Classes
{
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
