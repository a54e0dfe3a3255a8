/*
 * Holds a heading and a message for a plain text information box and has no behaviour of its own.
 */
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Information
{
    public class TextInformationBoxViewModel : BaseInformationBoxViewModel
    {
        public string TextTitle { get; set; }
        public string Message { get; set; }

        public TextInformationBoxViewModel()
        {

        }
    }
}
