/*
 * Axis along which content scrolls, either Vertical or Horizontal.
 */
namespace PackageAssistant.UI.Virtual
{
    public enum ScrollDirection
    {
        Vertical,
        Horizontal,
    }
}
