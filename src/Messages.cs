/// <summary>
/// Holds the string tags of the UDP text protocol spoken with the tablet. Each message starts with
/// a tag, and its fields are joined by Separator. UDPController matches incoming text against these
/// tags by prefix.
/// </summary>
public class Messages
{
    public const string Registration = "#registration";
    public const string CloseConnection = "#closeconnection";
    public const string StartGame = "#startgame";
    public const string GetGames = "#getgames";
    public const string GetGamesResponce = "#games";
    public const string GetActivation = "#getactivation";
    public const string CancelRegistration = "#cancelreg";
    public const string ActivationStatus = "#activation";
    /// <summary>
    /// Divides a tag from its fields, as in "#activation|ok" or "#game:water|0.2|0.8".
    /// </summary>
    public const string Separator = "|";
    public const string ActivationStatusOk = "ok";
    public const string ActivationStatusNeedActivation = "needactivation";


    /// <summary>
    /// Game tags share the "#game:" prefix, and some are prefixes of others. "#game:water" begins
    /// "#game:waterintencive", and "#game:tdstart" begins "#game:tdstartdamage", so prefix checks
    /// have to be ordered or have to exclude the longer tag.
    /// </summary>
    public const string SetupWaterDepth = "#game:water";
    public const string SetupWaterIntencive = "#game:waterintencive";
    public const string TimeyearPause = "#game:timeyearspause";
    public const string TimeyearSpeed = "#game:timeyearsspeed";
    public const string TimeyearTime = "#game:timeyearstime";
    public const string NextShapes = "#game:nextshape";
    public const string GridSize = "#game:gridsz";
    public const string FrostSpeed = "#game:frostspeed";

    public const string TDStartGame = "#game:tdstart";
    public const string TDSetGameTime = "#game:tdgametime";
    public const string TDSetStartDamage = "#game:tdstartdamage";
    public const string TDSetDifficly = "#game:tddifficly";

    public const string CnDStartGame = "#game:cndstart";
    public const string CnDSetGameTime = "#game:cndgametime";
    public const string CnDSetGameWinScore = "#game:cndgamewinscore";

    public const string BallSetSpeed = "#game:ballspeed";
    public const string BallSetSize = "#game:ballsize";
    public const string BallSetBorderChangeColorTime = "#game:ballbordertime";

    public const string ButterflyHillMonsterSpeed = "#game:btfhllmonstspeed";
    public const string ButterflyHillMonsterCount = "#game:btfhllmonstcount";
    public const string ButterflyHillMonsterSpawnPoints = "#game:btfhllmonstspawnpts";
    public const string NightAndDay = "#game:setnd";
    public const string SetGameStart = "#game:gamestart";
}
