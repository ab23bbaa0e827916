/*
 * Holds settings sent by the server, with client defaults for any key the server leaves out.
 * FromSerSettingInfoes turns the server's key/value list into a dictionary and starts from a
 * default instance. It then overwrites each property whose key is present, parsing booleans,
 * integers and versions as needed. It also builds the latest announcement, marking it shown when
 * its id is in the locally stored AnnounceShown record. The two small types at the end hold the
 * announcement and the video ad options.
 */
using System;
using System.Linq;
#region using

#endregion

public class ServerSetting
{
    #region Constructors

    public ServerSetting()
    {
        // Defaults to the version the setting service reports for this client, so construction
        // needs the service locator ready.
        Version = ServiceLocator.Resolve<ISettingService>().GetServerCorrespondingVersionToClient();
        // Defaults that stay when the server omits a key or the fetch fails.
        IsVideoAdvertisementActive = true;
        IsWallAdvertisementActive = false;
        LastNews = "تابناک: بازی رایانه ای";
        StartMoney = 400;
        VideoCoin = 25;
        TapsellConfig = new TapsellConfig();
    }

    #endregion Constructors

    #region Properties

    public Version Version { get; set; }

    public bool IsVideoAdvertisementActive { get; set; }

    public bool IsWallAdvertisementActive { get; set; }

    public string LastNews { get; set; }

    public string LastNewsLink { get; set; }

    public Announce LastServerAnnounce { get; set; }

    public TapsellConfig TapsellConfig { get; set; }

    public int VideoCoin { get; set; }

    public string AlneNixVideoUrl { get; set; }

    public bool ShowAlneNixVideoOnStartup { get; set; }

    public int AlneNixVideoAdvertisementAward { get; set; }

    public string AlneNixVideoAdvertisementMessage { get; set; }

    public int AlneNixVideoAdvertisementId { get; set; }
    public int StartMoney { get; set; }

    #endregion Properties

    #region Public Methods

    public static ServerSetting FromSerSettingInfoes(ServerSettingInfoes serverSettingInfoes)
    {
        // Settings must be non-null, and a repeated key makes ToDictionary throw
        // ArgumentException.
        var infoes = serverSettingInfoes.settings.ToDictionary(info => info.key, info => info.value);
        var serverSetting = new ServerSetting();
        if (infoes.ContainsKey("IsVideoAdvertisementActive"))
            serverSetting.IsVideoAdvertisementActive = bool.Parse(infoes["IsVideoAdvertisementActive"]);
        if (infoes.ContainsKey("IsWallAdvertisementActive"))
            serverSetting.IsWallAdvertisementActive = bool.Parse(infoes["IsWallAdvertisementActive"]);
        if (infoes.ContainsKey("LastNews"))
            serverSetting.LastNews = infoes["LastNews"];
        if (infoes.ContainsKey("LastNewsLink"))
            serverSetting.LastNewsLink = infoes["LastNewsLink"];
        // System.Version needs at least major and minor parts, as in "1.6"; fewer parts throw.
        if (infoes.ContainsKey("Version"))
            serverSetting.Version = new Version(infoes["Version"]);

        // The announcement is built only when all three keys are present; otherwise it stays null.
        if (infoes.ContainsKey("AnnounceText") && infoes.ContainsKey("AnnounceLink") && infoes.ContainsKey("AnnounceId"))
        {
            // The stored record is read once; with none stored, the announcement counts as not
            // shown.
            var announceShown = ServiceLocator.Resolve<IStorageService>().ResolveData<AnnounceShown>();

            var id = int.Parse(infoes["AnnounceId"]);
            serverSetting.LastServerAnnounce = new Announce
            {
                Id = id,
                Link = infoes["AnnounceLink"],
                Text = infoes["AnnounceText"],
                IsShown = announceShown != null && announceShown.Ids.Contains(id),
            };
        }

        serverSetting.TapsellConfig = new TapsellConfig();

        // The two ad-video options are taken together. If either key is missing, both keep their
        // defaults: skippable, minimum award 0.
        if (infoes.ContainsKey("TapsellIsSkipable") && infoes.ContainsKey("TapsellMinimumAward"))
        {
            serverSetting.TapsellConfig.IsSkipable = bool.Parse(infoes["TapsellIsSkipable"]);
            serverSetting.TapsellConfig.MinimumAward = int.Parse(infoes["TapsellMinimumAward"]);
        }

        if (infoes.ContainsKey("VideoCoin"))
            serverSetting.VideoCoin = int.Parse(infoes["VideoCoin"]);
        if (infoes.ContainsKey("AlneNixVideoUrl"))
            serverSetting.AlneNixVideoUrl = infoes["AlneNixVideoUrl"];
        if (infoes.ContainsKey("ShowAlneNixVideoOnStartup"))
            serverSetting.ShowAlneNixVideoOnStartup = bool.Parse(infoes["ShowAlneNixVideoOnStartup"]);
        if (infoes.ContainsKey("AlneNixVideoAdvertisementAward"))
            serverSetting.AlneNixVideoAdvertisementAward = int.Parse(infoes["AlneNixVideoAdvertisementAward"]);
        if (infoes.ContainsKey("AlneNixVideoAdvertisementMessage"))
            serverSetting.AlneNixVideoAdvertisementMessage = infoes["AlneNixVideoAdvertisementMessage"];
        if (infoes.ContainsKey("AlneNixVideoAdvertisementId"))
            serverSetting.AlneNixVideoAdvertisementId = int.Parse(infoes["AlneNixVideoAdvertisementId"]);
        if (infoes.ContainsKey("StartMoney"))
            serverSetting.StartMoney = int.Parse(infoes["StartMoney"]);
        return serverSetting;
    }

    #endregion Public Methods
}

/// <summary>
/// IsShown is decided at parse time from the stored shown-id record.
/// </summary>
public class Announce
{
    #region Constructors

    public Announce()
    {
    }

    #endregion Constructors

    #region Properties

    public string Text { get; set; }

    public string Link { get; set; }

    public int Id { get; set; }

    public bool IsShown { get; set; }

    #endregion Properties
}

/// <summary>
/// Defaults apply when the server omits either option: skippable, with a zero minimum award.
/// </summary>
public class TapsellConfig
{
    #region Constructors

    public TapsellConfig()
    {
        IsSkipable = true;
        MinimumAward = 0;
    }

    #endregion Constructors

    #region Properties

    public bool IsSkipable { get; set; }

    public int MinimumAward { get; set; }

    #endregion Properties
}
