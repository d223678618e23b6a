/*
 * Stand-in for the Crowd Control message library (ConnectorLib.JSON), written from the mod's
 * callers. Every message is one JSON object, serialised with Newtonsoft.Json and terminated by
 * a zero byte on the wire.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace ConnectorLib.JSON;

[JsonConverter(typeof(StringEnumConverter))]
public enum RequestType { Start, Stop, GameUpdate, KeepAlive }

[JsonConverter(typeof(StringEnumConverter))]
public enum ResponseType { EffectRequest, GameUpdate, EffectUpdate, DataResponse, RPC, KeepAlive }

[JsonConverter(typeof(StringEnumConverter))]
public enum EffectStatus
{
    Success, Failure, Unavailable, Retry, FailTemporary,
    Paused, Resumed, Finished,
    Visible, NotVisible, Selectable, NotSelectable
}

[JsonConverter(typeof(StringEnumConverter))]
public enum GameState { Ready, Error, Unknown, Paused, Menu, SafeArea, WrongMode, PipelineBusy }

/// <summary>Reasons an effect could not run; they combine as flags.</summary>
[Flags]
public enum StandardErrors : long
{
    None = 0,
    UnknownEffect = 1 << 0,
    Unavailable = 1 << 1,
    ImplementationError = 1 << 2,
    ObjectNotFound = 1 << 3,
    TemporarilyUnavailable = 1 << 4,
    DoesNotExist = 1 << 5,
    Temporary = 1 << 6,
    InvokeError = 1 << 7,
    OperationFailed = 1 << 8,
    INVALID_PARAM = 1 << 9,
    INVALID_PARAMETERS = 1 << 10,
    TargetInvalid = 1 << 11,
    UnknownError = 1 << 12,
    Busy = 1 << 13,
    ActionUnavailable = 1 << 14,
    EffectUnavailable = 1 << 15,
    NoPlayer = 1 << 16,
    InvalidParameter = 1 << 17,
    InternalClientError = 1 << 18,
    ResourceFailure = 1 << 19,
    EffectRetryNow = 1 << 20,
    DebugOnly = 1 << 21,
    AlreadyAtMaximum = 1 << 22,
    Invalid = 1 << 23,
    CallbackFailed = 1 << 24,
    FailTempRetry = 1 << 25,
    TypeUnavailable = 1 << 26,
    Failed = 1 << 27,
    InsufficientCurrency = 1 << 28,
    ExecutionFailed = 1 << 29,
    Unknown = 1 << 30,
    InvalidParameters = 1L << 31,
    FailTemporarily = 1L << 32,
    BadGameState = 1L << 33,
}

/// <summary>A message from the app to the game.</summary>
public class SimpleJSONRequest
{
    public RequestType type;

    [JsonIgnore] public bool IsKeepAlive => type == RequestType.KeepAlive;

    /// <summary>Reads one message; trailing zero bytes are ignored. Start and Stop carry an effect.</summary>
    public static SimpleJSONRequest Parse(string json)
    {
        json = json?.Trim('\0', ' ', '\r', '\n');
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            JObject obj = JObject.Parse(json);
            // A member sent as null arrives as none.
            foreach (JProperty empty in obj.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList()) empty.Remove();
            RequestType kind = obj["type"]?.ToObject<RequestType>() ?? RequestType.Start;
            return kind is RequestType.Start or RequestType.Stop
                ? obj.ToObject<EffectRequest>()
                : obj.ToObject<SimpleJSONRequest>();
        }
        catch (JsonException) { return null; }
    }
}

/// <summary>A viewer's request to start (or stop) an effect.</summary>
public class EffectRequest : SimpleJSONRequest
{
    public uint id;
    public string code;
    public string viewer;
    public JArray viewers;
    public JArray targets;
    /// <summary>Milliseconds, for timed effects.</summary>
    public long? duration;
    public JToken parameters;

    [JsonIgnore] public uint ID => id;
    public string requestID;
    public JToken arguments;

    public EffectResponse Success(string message = null) => EffectResponse.Success(id, message);
    public EffectResponse Retry(string message = null) => EffectResponse.Retry(id, message);
}

/// <summary>A message from the game to the app.</summary>
public abstract class SimpleJSONResponse
{
    public ResponseType type;
}

public class EmptyResponse : SimpleJSONResponse { }

public class EffectResponse : SimpleJSONResponse
{
    public uint id;
    public EffectStatus status;
    public string message;
    /// <summary>Milliseconds left on a timed effect.</summary>
    public long timeRemaining;

    public EffectResponse(uint id, EffectStatus status, string message = null, long timeRemaining = 0)
    {
        type = ResponseType.EffectRequest;
        this.id = id;
        this.status = status;
        this.message = message;
        this.timeRemaining = timeRemaining;
    }

    public EffectResponse(uint id, EffectStatus status, StandardErrors error) : this(id, status, error.ToString()) { }

    public static EffectResponse Success(uint id, string message = null) => new(id, EffectStatus.Success, message);
    public static EffectResponse Failure(uint id, string message = null) => new(id, EffectStatus.Failure, message);
    public static EffectResponse Failure(uint id, StandardErrors error) => new(id, EffectStatus.Failure, error);
    public static EffectResponse Retry(uint id, string message = null) => new(id, EffectStatus.Retry, message);
    public static EffectResponse Retry(uint id, long retryDelay, string message = null) => new(id, EffectStatus.Retry, message, retryDelay);
    public static EffectResponse Finished(uint id, string message = null) => new(id, EffectStatus.Finished, message);
    public static EffectResponse Finished(uint id, StandardErrors error) => new(id, EffectStatus.Finished, error);
    public static EffectResponse Paused(uint id, string message = null) => new(id, EffectStatus.Paused, message);
    public static EffectResponse Paused(uint id, StandardErrors error) => new(id, EffectStatus.Paused, error);
    public static EffectResponse Resumed(uint id, string message = null) => new(id, EffectStatus.Resumed, message);
    public static EffectResponse Resumed(uint id, StandardErrors error) => new(id, EffectStatus.Resumed, error);
}

/// <summary>Shows, hides, enables or disables one effect in the app's menu.</summary>
public class EffectUpdate : SimpleJSONResponse
{
    public string[] ids;
    public EffectStatus status;

    public EffectUpdate(string code, EffectStatus status)
    {
        type = ResponseType.EffectUpdate;
        ids = [code];
        this.status = status;
    }
}

public class GameUpdate : SimpleJSONResponse
{
    public GameState state;
    public string message;

    public GameUpdate(GameState state, string message = null)
    {
        type = ResponseType.GameUpdate;
        this.state = state;
        this.message = message;
    }
}

/// <summary>A named value reported to the app, such as a party member's name.</summary>
public class DataResponse : SimpleJSONResponse
{
    public string key;
    public JToken data;

    public DataResponse(string key, JToken data)
    {
        type = ResponseType.DataResponse;
        this.key = key;
        this.data = data;
    }
}

/// <summary>A call of one of the app's methods.</summary>
public class RpcRequest : SimpleJSONResponse
{
    public string method;
    public object[] args;
}
