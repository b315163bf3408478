// Stand-in for the game platform's web API server and SignalR signal server (see README.md).
// The seed file's shape. The same objects are the stand-in's live state after loading.
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Models;
using Lanrafen.Commons.Models.Protocols;

namespace PlatformServer;

/// <summary>Root of seed.json (snake_case names).</summary>
public class Seed
{
    public AppInfo App { get; set; } = new();
    public bool LanrafenMailauth { get; set; }
    public int PointsPerLevel { get; set; } = 100;
    public Dictionary<string, int> TrophyPoints { get; set; } = new();
    public Dictionary<string, int> TrophyCoins { get; set; } = new();
    public LauncherReleasenotesInfo ReleaseNotes { get; set; }
    public List<AvatarSeed> Avatars { get; set; } = new();
    public List<ContentSeed> Contents { get; set; } = new();
    public List<ShopItemSeed> ShopItems { get; set; } = new();
    public List<AccountSeed> Accounts { get; set; } = new();
    public List<List<string>> Friends { get; set; } = new();
    public List<FromTo> FriendRequests { get; set; } = new();
    public List<FromTo> Blocks { get; set; } = new();
    public List<FavoriteSeed> Favorites { get; set; } = new();
    public List<GroupSeed> Groups { get; set; } = new();
    public List<MessageSeed> Messages { get; set; } = new();

    /// <summary>Reads a seed file (comments and trailing commas allowed; enums as numbers or names).</summary>
    public static Seed Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            IncludeFields = true,
        };
        options.Converters.Add(new JsonStringEnumConverter());
        return JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
    }
}

public class AppInfo
{
    public string Version { get; set; } = "1.0.0.0";
    public string MinLauncherVersion { get; set; } = "0.0.0.0";
    public string UpdateUrl { get; set; } = "";
    public string CacheClearDate { get; set; } = "";
}

public class AvatarSeed
{
    public string AvatarId { get; set; }
    public string SourceUrl { get; set; }
}

public class ContentSeed
{
    public string Cuid { get; set; }
    public string ContentId { get; set; }
    /// <summary>"pc" or "browser".</summary>
    public string Type { get; set; } = "pc";
    public LoginType LoginType { get; set; }
    public string Name { get; set; }
    public string ListDisplayName { get; set; }
    public int LauncherIndex { get; set; }
    public bool IsNew { get; set; }
    public List<string> GroupKeys { get; set; } = new();
    public string IconUrl { get; set; }
    public string BannerUrl { get; set; }
    public string BackgroundUrl { get; set; }
    public string InstallBackgroundUrl { get; set; }
    public string FontColor { get; set; }
    public string BackgroundColor { get; set; }
    public string LogoUpColor { get; set; }
    public string LogoDownColor { get; set; }
    public string ExecuteUrl { get; set; }
    public bool IsCreateShortcut { get; set; }
    public string SupportPageUrl { get; set; }
    public bool InstallPermit { get; set; }
    public List<TabSeed> Tabs { get; set; } = new();
    public List<TermsSeed> Terms { get; set; } = new();
    public List<ContentTabResponseModel.ContentUniqueConfigInfo> UniqueConfigs { get; set; } = new();
    public List<TrophySeed> Trophies { get; set; } = new();
    [JsonIgnore] public bool IsBrowser => string.Equals(Type, "browser", StringComparison.OrdinalIgnoreCase);
}

public class TabSeed
{
    public ContentTabType TabType { get; set; }
    public string Url { get; set; }
}

public class TermsSeed
{
    public int TermsId { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string UpdateDate { get; set; }
}

public class TrophySeed
{
    public string TrophyId { get; set; }
    public string Name { get; set; }
    public TrophyType TrophyType { get; set; }
}

public class ShopItemSeed
{
    public string ItemId { get; set; }
    public string ContentUniqueId { get; set; }
    public int Price { get; set; }
    public string ImageUrl { get; set; }
    public string FontColor { get; set; }
    public string BackgroundColor { get; set; }
}

public class AccountSeed
{
    public string AccId { get; set; }
    public string LoginName { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string MailAddress { get; set; }
    public string FriendCode { get; set; }
    public string AvatarId { get; set; }
    public string Comment { get; set; } = "";
    public string LauncherId { get; set; }
    public CommunityStateDisclosure CommunityStateDisclosure { get; set; }
    public DisclosureScope DisclosureScope { get; set; }
    public bool AccountMailauth { get; set; }
    public bool RequiredChatTermsAgree { get; set; }
    public int Coins { get; set; }
    public List<string> OwnedItems { get; set; } = new();
    public string LogoutAt { get; set; }
    /// <summary>0 none, 4 SuspensionPenalty (until penalty_date), 5 SuspensionPenaltyIndefinitely.</summary>
    public LoginState LoginPenalty { get; set; }
    public string PenaltyDate { get; set; }
    public SendMessageErrorCode ChatPenalty { get; set; }
    public string ChatPenaltyDate { get; set; }
    public List<GameAccountSeed> Contents { get; set; } = new();
    public List<AccountContentUniqueConfig> UniqueConfig { get; set; } = new();
    public ProgressMessageInfo ProgressMessage { get; set; }
    public List<EarnedTrophy> Trophies { get; set; } = new();

    /// <summary>Live state: the real presence while connected (Offline when no hub connection).</summary>
    [JsonIgnore] public CommunityState RealState { get; set; } = CommunityState.Offline;
}

/// <summary>The account's game account of one content (V2/V3 content login checks user_name/password).</summary>
public class GameAccountSeed
{
    public string Cuid { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public DisclosureScope? DisclosureScope { get; set; }
}

public class EarnedTrophy
{
    public string TrophyId { get; set; }
    public string CompleteDate { get; set; }
}

public class FromTo
{
    public string From { get; set; }
    public string To { get; set; }
}

public class FavoriteSeed
{
    public string AccId { get; set; }
    public string FriendAccId { get; set; }
}

public class GroupSeed
{
    public string GroupId { get; set; }
    public string Name { get; set; }
    public string IconId { get; set; }
    public string Comment { get; set; } = "";
    public string Leader { get; set; }
    public List<string> SubLeaders { get; set; } = new();
    public List<string> Members { get; set; } = new();
    public List<string> Invitees { get; set; } = new();
    public string CreatedAt { get; set; }
    [JsonIgnore] public DateTime? LastMessageAt { get; set; }
}

public class MessageSeed
{
    public ChatType ChatType { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Message { get; set; }
    public string CreateAt { get; set; }
    public bool Read { get; set; }
}
