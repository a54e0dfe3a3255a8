/*
 * Keeps the signed-in user's token pair, saves every new pair through ILocalDriveManager and
 * renews it at Endpoints.OAuthRefresh. Instances come only from GetInstanceAsync, which refuses a
 * missing or refresh-expired pair, so tokenResponse is set from the start. GetAccessTokenAsync and
 * RefreshTokenIfItNeedsAsync refresh on demand once the 20-minute access token lapses.
 * StartRefreshingAsync schedules a timer-driven refresh shortly before the refresh token ends, and
 * Dispose stops that timer.
 */
using System;
using System.Collections.Generic;
using App;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using System.Threading.Tasks;
using System.Timers;
using System.Threading;
using Timer = System.Timers.Timer;

namespace PackageAssistant.Api.Models
{
    internal class UserCredentialDataModel : IDisposable
    {
        private readonly ILocalDriveManager _localDriveManager;
        private readonly ILoggingManager _loggingManager;
        private TokenResponse _tokenResponse;
        /// <summary>
        /// Every assignment, including the one in the constructor, writes the pair to local
        /// storage, so set this property rather than the field.
        /// </summary>
        private TokenResponse tokenResponse
        {
            get { return _tokenResponse; }
            set 
            {
                _tokenResponse = value;
                SaveTokenResponseLocal();
            }
        }
        /// <summary>
        /// The session counts as expired only when the refresh token has lapsed; an expired access
        /// token alone can still be renewed.
        /// </summary>
        public bool TokenIsExpired
        {
            get
            {
                if (tokenResponse == null) return true;
                return tokenResponse.RefreshTokenIsExpired();
            }
        }
        public string UserEmail
        {
            get { return tokenResponse.UserEmail; }
        }

        /// <summary>
        /// Guards the swap of tokenResponse, since timer-driven refreshes run on thread-pool
        /// threads.
        /// </summary>
        private object refreshLock = new object();
        private Timer refreshTimer;

        private UserCredentialDataModel(TokenResponse tokenResponse)
        {
            _localDriveManager = ServiceLocator.LocalDriveManager;
            _loggingManager = ServiceLocator.LoggingManager;

            this.tokenResponse = tokenResponse;
        }

        private void SaveTokenResponseLocal()
        {
            _localDriveManager.SaveTokenResponse(tokenResponse);
        }

        private async Task<bool> StartRefreshingAsync()
        {
            // A running timer is stopped and released before a new one is made, so repeated calls
            // keep a single schedule.
            if (refreshTimer != null && refreshTimer.Enabled)
            {
                refreshTimer.Stop();
                refreshTimer.Dispose();
            }

            var nextRefreshTimeResult = await GetNextRefreshTimeAsync();
            if (nextRefreshTimeResult.Item1)
            {
                // System.Timers.Timer accepts intervals up to Int32.MaxValue milliseconds, about
                // 24.8 days, so the 14-day refresh lifetime fits.
                refreshTimer = new Timer(nextRefreshTimeResult.Item2);
                refreshTimer.Elapsed += async (source, e) =>
                {
                    try
                    {
                        await RefreshTokenAsync();
                    }
                    catch (ServerUnavailableException) { }

                    nextRefreshTimeResult = await GetNextRefreshTimeAsync();
                    if (nextRefreshTimeResult.Item1)
                    {
                        refreshTimer.Interval = nextRefreshTimeResult.Item2;
                        refreshTimer.Start();
                    }
                };
                refreshTimer.Start();
            }

            return nextRefreshTimeResult.Item1;
        }

        private async Task<bool> RefreshTokenAsync()
        {
            _loggingManager.WriteLogLocal("Try Refresh Token");
            // The refresh request is abandoned after two seconds.
            using var cancelRequestSource = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            var result = await HttpHelper.PostAsync<TokenResponse>(Endpoints.OAuthRefresh, cancelRequestSource.Token,
                new RefreshTokenApiModel(tokenResponse.RefreshToken), null, null, null);

            if (result.Successful)
            {
                // The email is copied from the current pair onto the new one, so UserEmail
                // survives the refresh.
                result.ServerResponse.UserEmail = UserEmail;
                var jwtPayload = result.ServerResponse.getJwtPayloadData();
                // An inactive account throws before the new pair is stored or saved, so the old
                // pair stays in place.
                if (!jwtPayload.IsUserActive()) throw new UserNotActiveException();

                lock (refreshLock)
                {
                    tokenResponse = result.ServerResponse;
                }

                _loggingManager.WriteLogLocal("Token is successfully refreshed");
            }
            else
            {
                // Failure does not throw; it logs the minutes elapsed since the pair was issued
                // and returns false.
                var now = DateTime.Now;
                var exception = new ExceptionDetails(new Exception("Can't Refresh Token !!! " +
                    $"Now: {now}, Token Issued: {tokenResponse.Issued}. " +
                    $"Interval in minutes: {(now - tokenResponse.Issued).TotalMinutes}{Environment.NewLine}" +
                    $"result Error Message: {result.ErrorMessage}"),
                    new Dictionary<string, object> { { "result", result } },
                    "RefreshTokenAsync");

                _loggingManager.WriteLocal(exception, inTask: true, maxSecondsWork: 15);
            }

            return result.Successful;
        }

        private async Task<Tuple<bool, double>> GetNextRefreshTimeAsync()
        {
            // This is the time left on the refresh token less a 3-second margin: a pair issued
            // just now gives 1,209,600,000 - 3,000 = 1,209,597,000 ms.
            var miliseconds = (tokenResponse.RefreshTokenExpired() - DateTime.Now).TotalMilliseconds - 3000;
            _loggingManager.WriteLogLocal($"Try refresh after {miliseconds} miliseconds");

            // When the margin is already gone, one refresh is tried, and a
            // ServerUnavailableException from it is swallowed while other exceptions reach the
            // caller. If the time is still negative afterwards, the result is (false, -1).
            if (miliseconds < 0)
            {
                try
                {
                    await RefreshTokenAsync();
                }
                catch (ServerUnavailableException) { }

                miliseconds = (tokenResponse.RefreshTokenExpired() - DateTime.Now).TotalMilliseconds - 3000;
                if (miliseconds < 0)
                    return new Tuple<bool, double>(false, -1);
            }

            return new Tuple<bool, double>(true, miliseconds);
        }

        /// <summary>
        /// If Token is Expired --> Throw Exception - RefreshTokenExpiredException
        /// </summary>
        /// <exception cref="RefreshTokenExpiredException"></exception>
        public void ThrowIfExpired(string additionalMessage = "")
        {
            if (TokenIsExpired)
            {
                throw new RefreshTokenExpiredException($"{ additionalMessage } { _tokenResponse.Issued }");
            }
        }

        public static async Task<UserCredentialDataModel> GetInstanceAsync(TokenResponse tokenResponse, ILoggingManager loggingManager = null)
        {
            UserCredentialDataModel instance = null;
            if (tokenResponse != null && !tokenResponse.RefreshTokenIsExpired())
            {
                loggingManager?.WriteLogLocal("GetInstanceAsync With --> RefreshToken");
                instance = new UserCredentialDataModel(tokenResponse);
            }
            return instance;
        }

        public async Task<string> GetAccessTokenAsync()
        {
            // Order matters: a valid access token is returned without a network call, and a lapsed
            // refresh token yields an empty string without contacting the server. Any exception
            // from the refresh, such as UserNotActiveException, reaches the caller.
            if (tokenResponse == null) return string.Empty;
            if (!tokenResponse.AccessTokenIsExpired()) return tokenResponse.AccessToken;

            if (TokenIsExpired) return string.Empty;

            if (await RefreshTokenAsync()) return tokenResponse.AccessToken;

            return string.Empty;
        }

        public string GetRefreshToken()
        {
            return tokenResponse.RefreshToken;
        }

        public async Task<bool> RefreshTokenIfItNeedsAsync()
        {
            try
            {
                // This path does not check the refresh token's lifetime before posting; only
                // ServerUnavailableException becomes false, while UserNotActiveException still
                // propagates.
                if (!tokenResponse.AccessTokenIsExpired()) return true;
                return await RefreshTokenAsync();
            }
            catch (ServerUnavailableException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Clearing the field lets a later StartRefreshingAsync begin without a previous timer.
            if (refreshTimer != null && refreshTimer.Enabled)
            {
                refreshTimer.Stop();
                refreshTimer.Dispose();
            }
            refreshTimer = null;
        }
    }
}
