namespace DALSAFEN.Shared.XamarinForms.Interfaces
{
    /// <summary>
    /// The device's on-screen keyboard.
    /// </summary>
    public interface IKeyboardAccessor
    {
        void DismissKeyboard();
    }
}
