using System.Collections.Generic;
using PackageAssistant.Data.Enums;
using PackageAssistant.UI.Pages;
using PackageAssistant.ViewModels.Pages;

namespace App;

public static class DictionaryLookupExtensions
{
    public static TValue? GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out TValue? value) ? value : default;
}

public static class DevicePageExtensions
{
    public static DevicePageType ToPageType(this BasePage page) => page is DeviceInformationPage ? DevicePageType.Information :
                                                                page is DeviceTransferProcessPage ? DevicePageType.Transfer :
                                                                    page is DeviceGoogleRegistrationPage ? DevicePageType.GoogleRegistration :
                                                                        page is DeviceBackupAndRecoveryPage ? DevicePageType.BackupAndRecovery :
                                                                            page is DeviceMarketingOffersPage ? DevicePageType.MarketingOffers :
                                                                                page is LoansPage ? DevicePageType.Loans :
                                                                                    DevicePageType.Information;

    public static BasePage ToPage(this DevicePageType pageType, object? viewModel = null) => pageType switch
    {
        DevicePageType.Information => new DeviceInformationPage(viewModel as AndroidDevice),
        DevicePageType.Transfer => new DeviceTransferProcessPage(viewModel as TransferProcessViewModel),
        DevicePageType.GoogleRegistration => new DeviceGoogleRegistrationPage(viewModel as DeviceGoogleRegistrationViewModel),
        DevicePageType.BackupAndRecovery => new DeviceBackupAndRecoveryPage(viewModel as DeviceBackupAndRecoveryViewModel),
        DevicePageType.MarketingOffers => new DeviceMarketingOffersPage(viewModel as DeviceMarketingOffersViewModel),
        DevicePageType.Loans => new LoansPage(),
        _ => null
    };
}
