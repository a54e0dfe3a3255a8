/*
 * Plays a rotating playlist of downloaded media files through a WPF MediaPlayer and reports each
 * play to cloud storage. The queue's head is always the item being played. When an item ends, it
 * moves to the back of the queue and the next one starts. Each finished or stopped play produces a
 * stats record that is sent on a background task. If sending fails, the record is saved locally
 * for a later batch send. RefreshMedia, StopPlayback and the settings and authentication handlers
 * all replace the queue through OnMediaChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using PackageAssistant.Api.Models;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using Task = System.Threading.Tasks.Task;

namespace App{
    public class PlayerManager : IPlayerManager{
        private readonly ISettingManager settingManager;
        private readonly ICloudStorageManager cloudStorageManager;
        private readonly ILocalDriveManager localDriveManager;

        private readonly MediaPlayer mediaPlayer = new MediaPlayer();
        
        /// <summary>
        /// The queue is never emptied by playback. Rotation keeps every item, so the queue shrinks
        /// only when OnMediaChanged replaces it.
        /// </summary>
        private readonly Queue<MediaFileRecord> mediaQueue = new Queue<MediaFileRecord>();
        private MediaFileRecord currentMedia;

        public event EventHandler PlayingMediaChanged;
        public event EventHandler MediaChanged;

        //     ↓↓↓↓↓ Конструктор ↓↓↓↓↓     //

        public PlayerManager(){
            settingManager = ServiceLocator.SettingManager;
            cloudStorageManager = ServiceLocator.CloudStorageManager;
            localDriveManager = ServiceLocator.LocalDriveManager;

            settingManager.AllowPlayerChanged += OnAllowPlayerChanged;
            cloudStorageManager.UserAuthenticatedStatusChanged += OnUserAuthenticatedStatusChanged;
            mediaPlayer.MediaEnded += OnMediaEnded;
            mediaPlayer.MediaFailed += OnMediaFailed;
        }

        //    ↓↓↓↓↓ Свойства интерфейса ↓↓↓↓↓    //

        public MediaFileRecord PlayingMedia => CurrentMedia;

        public MediaFileRecord CurrentMedia{
            get{ return currentMedia; }
            private set{
                currentMedia = value;
                PlayingMediaChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        //     ↓↓↓↓↓ Методы интерфейса ↓↓↓↓↓     //

        public void StartPlayback(){
            // Peek throws on an empty queue, so IsMediaAvailable returning true is the
            // precondition for starting playback.
            CurrentMedia = mediaQueue.Peek();
            mediaPlayer.Open(new Uri(CurrentMedia.Path));
            mediaPlayer.Play();
        }

        public void StopPlayback(){
            // Stats go out before Stop, because Stop resets Position to zero. CurrentMedia must be
            // non-null here, since its Id is read.
            SendPlayerStatistics(true);
            mediaPlayer.Stop();
            DisposePlayingMedia();
            // Reloading the saved list restores the stored order that rotation had shifted.
            OnMediaChanged(localDriveManager.LoadPlayerMediaInfo());
        }

        public bool IsMediaAvailable(){
            return mediaQueue.Count != 0 && cloudStorageManager.UserIsAuthenticated;
        }

        //     ↓↓↓↓↓ Аналитика и запросы ↓↓↓↓↓     //

        public async Task RefreshMedia(){
            var prevMediaList = localDriveManager.LoadPlayerMediaInfo();
            var allowedMediaList = await cloudStorageManager.GetAndDownloadPlayerMediaAsync();

            if (allowedMediaList == null)
                return;
            
            // This copy refills the queue, kept apart from the list passed to SavePlayerMediaInfo.
            var duplicateList = allowedMediaList.ToList();

            // For example, with previous [A,B,C] and allowed [B,C,D], only A remains here, so only
            // A's file is deleted. Matching uses MediaFileRecord equality.
            prevMediaList.RemoveAll(media => allowedMediaList.Contains(media));

            prevMediaList.ForEach(media => File.Delete(media.Path));

            localDriveManager.SavePlayerMediaInfo(allowedMediaList);

            OnMediaChanged(duplicateList);
        }

        //     ↓↓↓↓↓ Private-методы ↓↓↓↓↓     //
        
        public async void SendAvailableStats(){
            var stats = localDriveManager.LoadPlayerStats();
            
            // Local stats are deleted only after the batch send reports success. Otherwise they
            // stay for the next call.
            if(stats.Count <= 0)
                return;
            
            if(await cloudStorageManager.SendPlayerStatsBatchAsync(stats))
                localDriveManager.DeletePlayerStats();
        }

        private void SendPlayerStatistics(bool interrupted){
            // The id and elapsed time are read on the calling thread before the task runs.
            // CurrentMedia and the player change on the next step.
            long mediaId = CurrentMedia.Id;
            // A stopped play reports its position, while a completed play reports the full
            // duration. For example, a stop at 12.5 s gives 12500 ms, and the long cast drops any
            // fraction.
            double elapsed = interrupted ? mediaPlayer.Position.TotalMilliseconds : mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
            
            var task = new Task(() => {
                var currentUser = settingManager.LocalSettings.CurrentUser;
                PlayerStatsApiModel data = new PlayerStatsApiModel(
                    settingManager.GlobalSettings.CompanyId.ToLongOrZero(),
                    currentUser.SalesPointId.ToLongOrZero(),
                    currentUser.ServerId.ToLongOrZero(),
                    mediaId,
                    settingManager.CurrentVersion.ToString(),
                    DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss zzz"),
                    (long)elapsed,
                    interrupted);
                
                // Result blocks only this background task, not the player's thread.
                bool writeResult = cloudStorageManager.SendPlayerStatsAsync(data).Result;
                
                if(!writeResult) 
                    localDriveManager.SavePlayerStats(data);
            });
            task.Start();
        }

        private void OnMediaChanged(List<MediaFileRecord> mediaList){
            // The queue is replaced, not merged. An empty list leaves nothing to play, so
            // IsMediaAvailable returns false.
            mediaQueue.Clear();
            mediaList.ForEach(item => mediaQueue.Enqueue(item));
            
            MediaChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DisposePlayingMedia(){
            mediaPlayer.Close();
            CurrentMedia = null;
        }

        //    ↓↓↓↓↓ Слушатель событий MediaPlayer ↓↓↓↓↓    //
        
        private void OnMediaEnded(object sender, EventArgs e){
            SendPlayerStatistics(false);
            // OnMediaChanged may have emptied the queue during playback, so the player closes
            // instead of advancing.
            if(mediaQueue.Count == 0){
                DisposePlayingMedia();
                return;
            }

            // For example, [A,B,C] becomes [B,C,A] when A ends, and StartPlayback then peeks B.
            mediaQueue.Enqueue(mediaQueue.Dequeue());
            
            StartPlayback();
        }

        private void OnMediaFailed(object sender, ExceptionEventArgs e){
            // On failure, playback stops without sending stats, and the queue is left unchanged.
            MessageBox.Show("Media Failed! Error info: " + e.ErrorException.Message);
            DisposePlayingMedia();
        }

        //    ↓↓↓↓↓ Слушатель событий PlayerManager ↓↓↓↓↓    //

        private void OnAllowPlayerChanged(object sender, EventArgs e){
            // Only disabling acts here. It empties the queue, but the current item keeps playing
            // until it ends.
            if(!settingManager.GlobalSettings.AllowPlayer)
                OnMediaChanged(new List<MediaFileRecord>(0));
        }
        
        private void OnUserAuthenticatedStatusChanged(object sender, EventArgs e){
            // StopPlayback reads CurrentMedia.Id, so it runs only while something is playing.
            if(!cloudStorageManager.UserIsAuthenticated && CurrentMedia != null)
                StopPlayback();
        }
    }
}
