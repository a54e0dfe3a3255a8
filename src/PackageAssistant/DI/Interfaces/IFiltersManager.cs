/*
 * Declares two filter sets: global filters, which are replaced as a whole, and local filters,
 * which are added, deleted, loaded and saved. Each set has a change event and a search overload.
 * The shared members clear checks, refresh both sets, and narrow an Apk list by either set.
 */
using App;
using PackageAssistant.ViewModels.Controls;
using System;
using System.Collections.Generic;

namespace PackageAssistant.DI.Interfaces
{
    public interface IFiltersManager
    {
        event EventHandler<GlobalFiltersChangedEventArgs> GlobalFiltersChangedEvent;
        void SetNewGlobalFilters(List<GlobalApkFilter> newFilters);
        IReadOnlyCollection<GlobalApkFilter> GetAllGlobalFilters();
        IReadOnlyCollection<GlobalApkFilter> GetAllGlobalFilters(string search);

        // local filters part
        event EventHandler<LocalFiltersChangedEventArgs> LocalFiltersChangedEvent;
        void SaveLocalFiltersInAnotherThread();
        void LoadLocalFilters();
        void AddNewLocalFilter(LocalApkFilter newLocalFilter);
        void DeleteLocalFilter(LocalApkFilter baseApkFilter);
        IReadOnlyCollection<LocalApkFilter> GetAllLocalFilters();
        IReadOnlyCollection<LocalApkFilter> GetAllLocalFilters(string search);
        /// <summary>
        /// Pass the same delegate to ClearEditClickHendlersForLocalFilters as to this method;
        /// SetClickHendlersForAll and ClearClickHendlersForAll pair the same way.
        /// </summary>
        void SetEditClickHendlersForLocalFilters(EventHandler<EventArgs> handleEditFilterClick);
        void ClearEditClickHendlersForLocalFilters(EventHandler<EventArgs> handleEditFilterClick);

        // common filter part
        void UncheckAllFilters();
        System.Threading.Tasks.Task UpdateLocalApkFiltersAsync(bool allowLocalPackages);
        System.Threading.Tasks.Task UpdateGlobalApkFiltersAsync();
        /// <summary>
        /// withApksOutsideFilters is a flag that GetApksByLocalFilters lacks.
        /// </summary>
        List<Apk> GetApksByGlobalFilters(List<Apk> apks, bool withApksOutsideFilters);
        List<Apk> GetApksByLocalFilters(List<Apk> apks);
        BaseApkFilter GetCurrentFilter();
        void SetClickHendlersForAll(EventHandler<EventArgs> handleApkFilterClick);
        void ClearClickHendlersForAll(EventHandler<EventArgs> handleApkFilterClick);
    }
}
