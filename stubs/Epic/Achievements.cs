// Stand-in for the Epic Online Services C# SDK's Achievements interface (namespace
// Epic.OnlineServices.Achievements): player achievement count and copy, and the completion infos of
// the achievement query and unlock. It answers with the achievements held for the player in this
// process: nothing here gives it any, so every player has none.
using System.Collections.Generic;

namespace Epic.OnlineServices.Achievements
{
    public struct PlayerAchievement
    {
        public Utf8String AchievementId { get; set; }
        public double Progress { get; set; }
    }

    public struct GetPlayerAchievementCountOptions
    {
        public ProductUserId UserId { get; set; }
    }

    public struct CopyPlayerAchievementByIndexOptions
    {
        public ProductUserId TargetUserId { get; set; }
        public uint AchievementIndex { get; set; }
        public ProductUserId LocalUserId { get; set; }
    }

    public struct OnQueryPlayerAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public struct OnUnlockAchievementsCompleteCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public sealed class AchievementsInterface
    {
        private readonly Dictionary<ProductUserId, List<PlayerAchievement>> _playerAchievements = new Dictionary<ProductUserId, List<PlayerAchievement>>();

        internal AchievementsInterface(Platform.PlatformInterface platform)
        {
        }

        public uint GetPlayerAchievementCount(ref GetPlayerAchievementCountOptions options)
        {
            lock (_playerAchievements)
                return options.UserId != null && _playerAchievements.TryGetValue(options.UserId, out var list) ? (uint)list.Count : 0u;
        }

        public Result CopyPlayerAchievementByIndex(ref CopyPlayerAchievementByIndexOptions options, out PlayerAchievement? outAchievement)
        {
            outAchievement = null;
            if (options.TargetUserId == null)
                return Result.InvalidParameters;
            lock (_playerAchievements)
            {
                if (!_playerAchievements.TryGetValue(options.TargetUserId, out var list) || options.AchievementIndex >= (uint)list.Count)
                    return Result.NotFound;
                outAchievement = list[(int)options.AchievementIndex];
            }
            return Result.Success;
        }
    }
}
