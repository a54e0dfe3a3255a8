/*
 * Declares media playback control, with events for media list and playing item changes, a refresh,
 * and stats sending.
 */
using System;
using System.Threading.Tasks;
using App;

namespace PackageAssistant.DI.Interfaces
{
    public interface IPlayerManager
    {
        event EventHandler MediaChanged;
        event EventHandler PlayingMediaChanged;
        MediaFileRecord PlayingMedia { get; }
        void StartPlayback();
        void StopPlayback();
        bool IsMediaAvailable();
        Task RefreshMedia();
        void SendAvailableStats();
    }
}
