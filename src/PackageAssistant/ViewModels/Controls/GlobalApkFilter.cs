/*
 * Marks an APK filter with a server id and passes the APK list and flags to BaseApkFilter. Its
 * button uses the "GlobalPackageRoundButton" style.
 */
using MVVMBase.Commands;
using System.Collections.Generic;
using PackageAssistant.Data;

namespace PackageAssistant.ViewModels.Controls
{
    public class GlobalApkFilter : BaseApkFilter
    {
        public GlobalApkFilter(string serverId, List<Apk> apks, bool isFixed,
            bool isRequiredForChoice, string name) : base(apks, isFixed, isRequiredForChoice, name)
        {
            ServerId = serverId;
            PackageStyle = "GlobalPackageRoundButton";
        }

        public string ServerId { get; }

        public string GetServerId() => ServerId;
    }
}
