/*
 * Appends one install-log record as a row to a Google Sheets spreadsheet that it finds in Google
 * Drive by the current year and month. The Drive and Sheets clients share one credential and an
 * optional host override. Drive supplies the spreadsheet ID, and then Sheets appends the row.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using static Google.Apis.Drive.v3.FilesResource;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource;
using PackageAssistant.Api.Models;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Http;
using PackageAssistant.DI;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Sheets.v4.Data;
using API_Sheets = Google.Apis.Sheets.v4;

namespace App
{
    class InstallLogExporter
    {
        /// <summary>
        /// The name is evaluated on each access, so it follows the clock. The month is padded to
        /// two digits, so month 3 becomes "03".
        /// </summary>
        static string spreadSheetName => DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("d2");
        static string valRange = "Лист1!A2:E";

        internal static void ExportInstallLog(GoogleOperatorAppInstallLogApiModel googleOperatorAppInstallLogApi)
        {
            var cred = ServiceLocator.SettingManager.GlobalSettings.GoogleCloudCredential.akf();
            var host = AppSettings.Settings.GoogleApisHost;
            var service = new DriveService(
                new BaseClientService.Initializer()
                {
                    HttpClientInitializer = cred,
                    ApplicationName = Plugin.Localization.CrossLocalization.Current.Dynamic.AppName,
                    BaseUri = string.IsNullOrEmpty(host) ? null : host + "/drive/v3/",
                });

            var servicesheet = new API_Sheets.SheetsService(
               new BaseClientService.Initializer()
               {
                   HttpClientInitializer = cred,
                   ApplicationName = Plugin.Localization.CrossLocalization.Current.Dynamic.AppName,
                   BaseUri = string.IsNullOrEmpty(host) ? null : host + "/",
               });

            ListRequest fileListReq = service.Files.List();
            fileListReq.Q = $"name = '{spreadSheetName}'";

            // This blocks on the list request. If several files share the name, the first one
            // returned is used.
            string spreadsheetId = (fileListReq.ExecuteAsync()).Result.Files.First().Id;

            List<IList<object>> newRecords = new List<IList<object>> {
                new List<object> {
                    // The order of these fields sets the column order of the appended row.
                    googleOperatorAppInstallLogApi.dateTime,
                    googleOperatorAppInstallLogApi.salesPoint,
                    googleOperatorAppInstallLogApi.phoneModel,
                    googleOperatorAppInstallLogApi.mobOperator,
                    googleOperatorAppInstallLogApi.phoneNumber,
                    googleOperatorAppInstallLogApi.packageName
                    }
            };

            AppendRequest request = servicesheet.Spreadsheets.Values.Append(
            new ValueRange { Values = newRecords }, spreadsheetId, valRange);

            // RAW stores the values as given, without parsing them. INSERTROWS adds new rows
            // instead of overwriting the cells below the table.
            request.ValueInputOption = AppendRequest.ValueInputOptionEnum.RAW;
            request.InsertDataOption = AppendRequest.InsertDataOptionEnum.INSERTROWS;
            // The returned task is not awaited, so the method returns before the append completes.
            request.ExecuteAsync();
        }


    }
}
