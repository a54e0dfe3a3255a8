/*
 * Keeps two sets of package filters and answers sorted or searched views of them. The global set
 * is replaced as a whole by a list from cloud storage. The local set is loaded from the local
 * drive and saved back to it after each add or delete. Every change raises that set's changed
 * event with the added and removed filters. Replaced filters are disposed before the event fires.
 * Click and edit handlers are attached to each filter one by one, so filters that arrive later
 * don't have them.
 */
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App;

public class FiltersManager : IFiltersManager
{
    public event EventHandler<GlobalFiltersChangedEventArgs> GlobalFiltersChangedEvent;

    /// <summary>
    /// Never null, because SetNewGlobalFilters ignores null, so the queries below need no null
    /// checks.
    /// </summary>
    private List<GlobalApkFilter> globalFilters = new();

    public void SetNewGlobalFilters(List<GlobalApkFilter> newFilters)
    {
        if (newFilters is null)
            return;

        // The old list is kept so it can be disposed and reported after the field already points
        // at the new one.
        List<GlobalApkFilter> oldFilters = globalFilters;
        globalFilters = newFilters;

        // Disposal runs before the event, so subscribers get the removed filters already disposed.
        oldFilters.ForEach((x) => x.Dispose());
        GlobalFiltersChangedEvent?.Invoke(this, new GlobalFiltersChangedEventArgs(globalFilters, oldFilters));
    }

    public IReadOnlyCollection<GlobalApkFilter> GetAllGlobalFilters()
    {
        // ToList takes a snapshot, so a later swap of the field doesn't change what the caller
        // holds.
        return globalFilters.OrderBy(x => x.Name).ToList().AsReadOnly();
    }

    public IReadOnlyCollection<GlobalApkFilter> GetAllGlobalFilters(string search)
    {
        // This is a case-insensitive substring match. An empty search matches every filter,
        // because IndexOf returns 0, and a null search throws ArgumentNullException.
        return globalFilters.Where(x => x.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(x => x.Name).ToList().AsReadOnly();
    }

    public event EventHandler<LocalFiltersChangedEventArgs> LocalFiltersChangedEvent;

    private List<LocalApkFilter> localFilters = new();

    private List<PackageGroup> GetLocalFilterDtos() => localFilters.Select(x => x.GetFilterDto()).ToList();

    public void SaveLocalFiltersInAnotherThread()
    {
        // The DTOs are built on the calling thread before Task.Run, so the background save never
        // reads localFilters while it changes. The task isn't awaited, so its failures go unseen
        // here, and two quick saves may finish in either order.
        var filterDtos = GetLocalFilterDtos();
        System.Threading.Tasks.Task.Run(() => ServiceLocator.LocalDriveManager.SaveLocalApkFilters(filterDtos));
    }

    public void LoadLocalFilters()
    {
        // Loading happens only while the list is empty, so once any filter exists, later calls do
        // nothing; the disposal below then has nothing to dispose.
        if (localFilters.Count == 0)
        {
            var currentFilters = localFilters;
            currentFilters?.ForEach(x => x.Dispose());

            localFilters = ServiceLocator.LocalDriveManager.LoadLocalApkFilters().Select(x => new LocalApkFilter(x)).ToList();

            LocalFiltersChangedEvent?.Invoke(this, new LocalFiltersChangedEventArgs(localFilters, currentFilters));
        }
    }

    public IReadOnlyCollection<LocalApkFilter> GetAllLocalFilters()
    {
        return localFilters.OrderBy(x => x.Name).ToList().AsReadOnly();
    }

    public IReadOnlyCollection<LocalApkFilter> GetAllLocalFilters(string search)
    {
        return localFilters.Where(x => x.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(x => x.Name).ToList().AsReadOnly();
    }

    public void AddNewLocalFilter(LocalApkFilter newLocalFilter)
    {
        if (newLocalFilter is not null)
        {
            localFilters.Add(newLocalFilter);
            SaveLocalFiltersInAnotherThread();

            // The removed set is null here, and the added set is null on delete, so subscribers
            // must handle null on either side.
            LocalFiltersChangedEvent?.Invoke(this, new LocalFiltersChangedEventArgs(new() { newLocalFilter }, null));
        }
    }

    public void DeleteLocalFilter(LocalApkFilter baseApkFilter)
    {
        if (baseApkFilter is not null)
        {
            // The save and the event run even if the filter wasn't in the list and Remove returned
            // false.
            localFilters.Remove(baseApkFilter);
            SaveLocalFiltersInAnotherThread();

            LocalFiltersChangedEvent?.Invoke(this, new LocalFiltersChangedEventArgs(null, new() { baseApkFilter }));
        }
    }

    public System.Threading.Tasks.Task UpdateLocalApkFiltersAsync(bool allowLocalPackages)
    {
        // This is synchronous; when allowLocalPackages is false the current local list stays as it
        // is.
        if (allowLocalPackages)
            LoadLocalFilters();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    // The company's bundles from the server; when they can't be had, those kept from the last time stay.
    public async System.Threading.Tasks.Task UpdateGlobalApkFiltersAsync()
    {
        try
        {
            SetNewGlobalFilters(await ServiceLocator.CloudStorageManager.LoadFiltersAsync());
        }
        catch (Exception ex)
        {
            // The exception is only logged and not rethrown, so awaiting callers never see the
            // failure.
            ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(UpdateGlobalApkFiltersAsync)), true);
        }
    }

    // The apps of the market that one of the bundles holds (all of them while no bundle is known),
    // and, when asked, those of no bundle too.
    public List<Apk> GetApksByGlobalFilters(List<Apk> apks, bool withApksOutsideFilters)
    {
        // Matching is by ServerId. With the flag false and one filter holding ServerId 5, an apk
        // with ServerId 7 is dropped.
        return apks.Where(apk => withApksOutsideFilters || globalFilters.Count == 0 || globalFilters.Any(filter => filter.Apks.Any(filterApk => filterApk.ServerId == apk.ServerId))).ToList();
    }

    // The local packages that one of the user's own packages names.
    public List<Apk> GetApksByLocalFilters(List<Apk> apks)
    {
        // Matching is by PackageName. With no local filters the result is empty, unlike the global
        // case.
        return apks.Where(apk => localFilters.Any(filter => filter.Apks.Any(filterApk => filterApk.PackageName == apk.PackageName))).ToList();
    }

    public void SetEditClickHendlersForLocalFilters(EventHandler<EventArgs> handleEditFilterClick)
    {
        foreach (var item in localFilters)
        {
            // Adding the same handler twice makes it fire twice, and each clear removes only one
            // of those subscriptions.
            item.EditFilterWasClicked += handleEditFilterClick;
        }
    }

    public void ClearEditClickHendlersForLocalFilters(EventHandler<EventArgs> handleEditFilterClick)
    {
        foreach (var item in localFilters)
        {
            item.EditFilterWasClicked -= handleEditFilterClick;
        }
    }

    public void UncheckAllFilters()
    {
        globalFilters.ForEach(x => x.IsChecked = false);
        localFilters.ForEach(x => x.IsChecked = false);
    }

    public BaseApkFilter GetCurrentFilter()
    {
        // Global filters come first, so a checked global filter wins over a checked local one. The
        // result is null when none is checked.
        return globalFilters.Select(x => x as BaseApkFilter).Concat(localFilters).FirstOrDefault(x => x.IsChecked);
    }

    public void SetClickHendlersForAll(EventHandler<EventArgs> handleApkFilterClick)
    {
        // The same handler goes to both lists, so a sender can be either a global or a local
        // filter.
        foreach (var item in globalFilters)
        {
            item.IWasClicked += handleApkFilterClick;
        }

        foreach (var item in localFilters)
        {
            item.IWasClicked += handleApkFilterClick;
        }
    }

    public void ClearClickHendlersForAll(EventHandler<EventArgs> handleApkFilterClick)
    {
        foreach (var item in globalFilters)
        {
            item.IWasClicked -= handleApkFilterClick;
        }

        foreach (var item in localFilters)
        {
            item.IWasClicked -= handleApkFilterClick;
        }
    }
}
