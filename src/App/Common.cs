/*
 * Small contracts that pages and controls implement so other code can report progress, flag SMS
 * checks and pass passwords as SecureString without knowing the concrete page type.
 */
using Microsoft.Win32;
using PackageAssistant.Animations;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Plugin.Localization;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.Api.Models;

namespace App
{
    /// <summary>
    /// Adds a status line and user notifications on top of IProgressReporter.
    /// </summary>
    public interface IProcessReporter : IProgressReporter
    {
        void SetStatus(string progress);
        void SendNotification(string notification);
    }

    public interface IDataItemOwner
    {
        bool IsNeedCheckSms { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal, unlike the public interfaces around
    /// it.
    /// </summary>
    interface PasswordChangeRequest
    {
        bool PasswordsAreEquals { get; }
        bool PasswordsNotEmpty { get; }

        System.Security.SecureString FirstSecurePassword { get; }
    }

    public interface ISettingsPage
    {
        void SetPassword(string password);
    }

    public interface IPasswordInput
    {
        System.Security.SecureString SecurePassword { get; }
        void ClearPassword();
    }
}
