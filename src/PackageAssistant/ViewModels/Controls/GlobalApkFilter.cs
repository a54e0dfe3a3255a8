using MVVMBase.Commands;
using System.Collections.Generic;
using PackageAssistant.Data;

namespace PackageAssistant.ViewModels.Controls
{
    public class GlobalApkFilter : BaseApkFilter
    {
        public GlobalApkFilter(string serverId, List<Apk> elements, bool selectable,
            bool removable, string buttonStyle) : base(elements, selectable, removable, buttonStyle)
        {
            ServerId = serverId;
            PackageStyle = "GlobalPackageRoundButton";
        }

        public string ServerId { get; }

        public string GetServerId() => ServerId;
    }
}
