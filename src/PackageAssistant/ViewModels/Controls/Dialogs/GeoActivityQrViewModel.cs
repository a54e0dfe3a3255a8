/*
 * Builds a QR dialog whose link combines the company id from global settings with the current
 * user's sales point, server id, operator ids and store coordinates, all read once in the
 * constructor. If the company, sales point or user id is null or empty, the message says the sales
 * point can't be determined and the QR is hidden; otherwise the message asks the user to scan. Url
 * is rebuilt on each read from those captured fields plus AirAlarm and Comment, the two values the
 * user can edit.
 */
using System.Windows;
using App;
using MVVMBase;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public class GeoActivityQrViewModel : BaseDialogViewModel
    {
        private readonly string companyId;
        private readonly string salesPointId;
        private readonly string userId;
        private readonly long[] operatorIds;

        private readonly string storeLatitude;
        private readonly string storeLongitude;

        public GeoActivityQrViewModel()
        {
            UserAccount currentUser = ServiceLocator.SettingManager.LocalSettings.CurrentUser;

            Title = "QR";
            companyId = ServiceLocator.SettingManager.GlobalSettings.CompanyId;
            salesPointId = currentUser.SalesPointId;
            userId = currentUser.ServerId;
            operatorIds = currentUser.OperatorIds;

            storeLatitude = currentUser.StoreLatitude;
            storeLongitude = currentUser.StoreLongitude;

            // Only these three ids decide visibility, so the QR can still be shown when the
            // operator ids or store coordinates are null or empty.
            if (string.IsNullOrEmpty(companyId) ||
                string.IsNullOrEmpty(salesPointId) ||
                string.IsNullOrEmpty(userId))
            {
                Message = Localization.UnableToDetermineSalesPoint;
                IsQrVisible = false;
            }
            else
            {
                Message = Localization.ScanQrToVerifyWorkingHours;
                IsQrVisible = true;
            }
        }

        public Window MainWindow { get; set; }
        public string Message { get; private set; }
        public bool IsQrVisible { get; private set; }


        /// <summary>
        /// Marked as depending on AirAlarm and Comment, the only inputs here that change after
        /// construction. The getter does not check IsQrVisible, so it builds a link even when the
        /// ids are missing.
        /// </summary>
        [DependsOnProperty(nameof(AirAlarm), nameof(Comment))]
        public string Url
        {
            get
            {
                return Endpoints.DashboardGeoActivityUrl(companyId, salesPointId, userId, operatorIds, AirAlarm, Comment, storeLatitude, storeLongitude);
            }
        }

        public bool AirAlarm
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public string Comment
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public override Window Window
        {
            get => base.Window;
            set
            {
                base.Window = value;
                // Unlike the other dialogs, this one sizes to fit its content in both directions.
                Window.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }
    }
}
