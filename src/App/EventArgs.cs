/*
 * Event argument types that carry a client update model, a device, old and new filter lists, a
 * pair of flags, a transfer request or a visibility state with an event. Each constructor stores
 * its arguments as given, with no copying and no checks.
 */
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System;
using System.Collections.Generic;

namespace App
{
    #region host

    public class ClientUpdateEventArgs : EventArgs
    {
        public ClientUpdateApiModel ClientUpdate { get; set; }

        public ClientUpdateEventArgs(ClientUpdateApiModel clientUpdate)
        {
            ClientUpdate = clientUpdate;
        }
    }

    public class DeviceEventArgs : EventArgs
    {
        public AndroidDevice Device { get; }

        public DeviceEventArgs(AndroidDevice device)
        {
            Device = device;
        }
    }

    public class GlobalFiltersChangedEventArgs : EventArgs
    {
        public List<GlobalApkFilter> NewFilters { get; }

        public List<GlobalApkFilter> OldFilters { get; }

        /// <summary>
        /// Both lists are stored by reference, so later changes to them can be seen through these
        /// args.
        /// </summary>
        public GlobalFiltersChangedEventArgs(List<GlobalApkFilter> newFilters, List<GlobalApkFilter> oldFilters)
        {
            this.NewFilters = newFilters;
            this.OldFilters = oldFilters;
        }
    }

    public class FlagsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Internal fields, readable only from within this assembly, unlike the public properties
        /// on the other args.
        /// </summary>
        internal readonly bool IsEnabled;
        internal readonly bool IsForced;

        public FlagsChangedEventArgs(bool isEnabled, bool isForced)
        {
            IsEnabled = isEnabled;
            IsForced = isForced;
        }
    }

    /// <summary>
    /// Send to collection of local apps filters
    /// </summary>
    public class LocalFiltersChangedEventArgs : EventArgs
    {
        public List<LocalApkFilter> NewFilters { get; }

        public List<LocalApkFilter> OldFilters { get; }

        public LocalFiltersChangedEventArgs(List<LocalApkFilter> newFilters, List<LocalApkFilter> oldFilters)
        {
            this.NewFilters = newFilters;
            this.OldFilters = oldFilters;
        }
    }

    /// <summary>
    /// Carries the two devices, the data types to transfer and pairs of StorageType values; the
    /// arrays are stored as passed, and nulls go through unchecked.
    /// </summary>
    public class TransferRequestEventArgs : EventArgs
    {
        public AndroidDevice FromDevice { get; }

        public AndroidDevice ToDevice { get; }

        public DeviceDataType[] Operations { get; }

        public Tuple<StorageType, StorageType>[] FromToStorages { get; }

        public TransferRequestEventArgs(AndroidDevice fromDevice, AndroidDevice toDevice, DeviceDataType[] operations, Tuple<StorageType, StorageType>[] fromToStorages)
        {
            this.FromDevice = fromDevice;
            this.ToDevice = toDevice;
            this.Operations = operations;
            this.FromToStorages = fromToStorages;
        }
    }

    public class VisibilityEventArgs : EventArgs
    {
        public bool IsVisible { get; }

        public VisibilityEventArgs(bool isVisible)
        {
            this.IsVisible = isVisible;
        }
    }
    #endregion host
}
