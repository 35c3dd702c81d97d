/*
 * Exposes whether a key sequence is being handled; KeyboardWedgeScanner implements it.
 */
namespace BarcodeScannerWPF.Custom
{
    public interface IHandler
    {
        bool Handled { get; }
    }
}
