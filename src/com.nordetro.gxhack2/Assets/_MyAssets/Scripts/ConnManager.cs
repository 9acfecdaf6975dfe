/*
 * Wraps the game's calls to its backend server. Each public method builds a URL from a host plus a
 * path, optionally serializes a LitJson body, and passes both to MyHttpRequest with a reply lambda
 * and an error lambda. Each reply goes through parseResponsedData, getResponsedCode and isSuccess.
 * The caller's SendRequestCallback then gets true (usually with the reply's data node) or false
 * with the server's code, while transport errors and most rejected arguments report
 * RESP_CODE_UNKNOWN. Authenticated calls send uid, an access token from
 * GameManager.generateAccessToken and a MyUtils.getNow timestamp. A few reads share a per-URL
 * cache held in two dictionaries, so a repeat inside the time window skips the request.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// 這是和主機溝通的相關功能管理員
/// </summary>

public class ConnManager : Singleton<ConnManager>
{

    #region 全域變數

    //debug mode 會把很多資訊印到console上
    private const bool DEBUG_LOG = false;

    //API的cache時間
    private const int API_CACHE_TIME = 300;


    //
    //response的代號備註
    //

    //-1表示不明原因失敗
    public const int RESP_CODE_UNKNOWN                  = -1;

    //0表示成功
    public const int RESP_CODE_SUCCESS                  = 0;

    //1表示主機內部錯誤
    public const int RESP_CODE_INTERNAL_ERROR           = 1;

    //2表示參數錯誤
    public const int RESP_CODE_PARAMETER_WRONG          = 2;

    //3表示沒有資料
    public const int RESP_CODE_NO_DATA                  = 3;

    //4表示存取DB出錯
    public const int RESP_CODE_ACCESS_DB_ERROR          = 4;

    //5表示無權存取
    public const int RESP_CODE_REQUEST_DENY             = 5;

    //6表示請求的json資料格式錯誤
    public const int RESP_CODE_JSON_DATA_WRONG          = 6;

    //7表示不當的request method
    public const int RESP_CODE_WRONG_REQUEST_METHOD     = 7;

    //8表示API 版本錯誤
    public const int RESP_CODE_WRONG_API_VERSION        = 8;

    //9表示資料已存在
    public const int RESP_CODE_DATA_DUPLICATED          = 9;

    //60表示送mail失敗
    public const int RESP_CODE_SEND_MAIL_FAILED         = 60;

    //70表示驗證access token失敗
    public const int RESP_CODE_VERIFY_ACCESS_TOKEN_FAILED = 70;

    //71表示驗證timestamp失敗
    public const int RESP_CODE_VERIFY_TIMESTAMP_FAILED   = 71;

    //98表示registerUser被拒
    public const int RESP_CODE_RESGISTER_DENY = 98;

    //99表示loginUser被拒
    public const int RESP_CODE_LOGIN_DENY = 99;


    //意外的error codes

    //300表示該帳號不存在
    public const int RESP_CODE_USER_NOT_EXISTED = 300;

    //301表示uid寫錯了
    public const int RESP_CODE_INVALID_UID = 301;

    //302表示device id寫錯了
    public const int RESP_CODE_INVALID_DEVICE_ID = 302;

    //303表示冒用別人的email
    public const int RESP_CODE_EMIAL_HAS_TAKEN = 303;

    //304表示別人已經用這個nickname登入過了
    public const int RESP_CODE_NICKNAME_HAS_TAKEN = 304;

    //305表示戰鬥紀錄的平台不相同
    public const int RESP_CODE_DIFFERENT_PLATFORM = 305;

    //666表示你被灰中了
    public const int RESP_CODE_BLACKLIST = 666;

    //5001代表arena有資料了
    public const int RESP_CODE_ARENA_DATA_HAS_EXISTED = 5001;

    //9000代表遊戲數據版本不兼容
    public const int RESP_CODE_GAME_DATA_NOT_COMPATIBLE = 9000;



    /// <summary>
    /// cache資料用的字典
    /// </summary>
    private Dictionary<string, JsonData> cachedData = new Dictionary<string, JsonData>();

    /// <summary>
    /// 對應到cache資料用的字典
    /// </summary>
    private Dictionary<string, DateTime> cachedTime = new Dictionary<string, DateTime>();


    #endregion


    #region 建構子


    /// <summary>
    /// 建構子
    /// </summary>
    public ConnManager()
    {

    }


    #endregion


    #region 私有方法


    /// <summary>
    /// 解析回傳的資料，讀出來並return
    /// </summary>
    private JsonData parseResponsedData(string responsedData)
    {
        // Parses the whole reply text into a JsonData tree. The server is expected to answer with
        // one object carrying path, message, code, time and data, because each key is read below.
        // If the text is not JSON, JsonMapper throws here, so none of the caller's code after this
        // call in the reply lambda runs and no callback is made from that path.
        JsonData resp = JsonMapper.ToObject(responsedData);

        // These locals only feed the log message below. The calling lambda reads code and message
        // again through getResponsedCode and getResponsedMessage, so changing how they are read
        // here does not change what callbacks see.
        string path = resp["path"].ToString();
        string message = resp["message"].ToString();
        int code = resp["code"].AsInt;
        string time = resp["time"].ToString();
        JsonData data = resp["data"];

        // Written with Debug.LogFormat directly, not through log(), so every parsed reply is
        // printed whatever DEBUG_LOG holds. The data node is formatted through its own ToString.
        Debug.LogFormat("------------------------\n" +
                        "path: {0}\n" +
                        "message: {1}\n" +
                        "code: {2}\n" +
                        "time: {3}\n" +
                        "data: {4}\n" +
                        "------------------------", path, message, code, time, data);
        
        //回傳json格式的資料
        return resp;
    }

    /// <summary>
    /// 回傳該筆回應是否成功
    /// </summary>
    private bool isSuccess(JsonData jsonobj)
    {
        // Only the exact value 0 counts as success. Every other code is a failure, including the
        // server's 3 for no data and the locally produced -1.
        int respCode = getResponsedCode(jsonobj);
        return (respCode == RESP_CODE_SUCCESS);
    }

    /// <summary>
    /// 回傳response code
    /// </summary>
    private int getResponsedCode(JsonData jsonobj)
    {
        // Reads the top-level code as an int. Both isSuccess and the code handed to callbacks come
        // from this method, so the boolean and the number a callback receives always agree.
        return jsonobj["code"].AsInt;
    }

    /// <summary>
    /// 回傳response message
    /// </summary>
    private string getResponsedMessage(JsonData jsonobj)
    {
        // Reads message with AsString, while parseResponsedData uses ToString on the same field.
        // In this class the value only goes into warning logs and never reaches a callback.
        return jsonobj["message"].AsString;
    }

    /// <summary>
    /// 回傳response data
    /// </summary>
    private JsonData getData(JsonData jsonobj)
    {
        // Returns only the payload node. Callbacks never see the envelope's path, message or time;
        // loadServiceInfo and loadStockData read time themselves before they call back.
        return jsonobj["data"];
    }


    /// <summary>
    /// 取得連線的URL
    /// </summary>
    private string getConnURL(string uri = "")
    {
        // The host comes from the GAME_SERVER_URL environment variable, read again on every call,
        // and the built-in default is used only when the variable is null. The host and path are
        // joined by plain concatenation with no separator added, so each path passed in must begin
        // with '/'. For example, host H and "/player/login" give "H/player/login".
        string hostname = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://gameserver.example/goblinxshop";

        //串成proto + hostname + uri的格式
        string targetUrl = hostname + uri;

        // Goes through log(), so the final URL is printed only when DEBUG_LOG is true.
        log(">>> targetUrl: " + targetUrl);

        //回傳目標URL
        return targetUrl;
    }

    /// <summary>
    /// cache the data with specific url
    /// </summary>
    private void cacheData(string url, JsonData data)
    {
        // Writes the payload and its timestamp under the same URL key. The two dictionaries are
        // always updated together so that getCachedData finds a time for every stored payload.
        // Storing again for a URL that is already cached overwrites both values, which restarts
        // that entry's lifetime from now.
        if (cachedData.ContainsKey(url)) {
            cachedData[url] = data;
        } else {
            cachedData.Add(url, data);
        }
        // MyUtils.getNowDate supplies the time that getCachedData later passes to
        // MyUtils.getElapsedSeconds to measure the entry's age.
        if (cachedTime.ContainsKey(url)) {
            cachedTime[url] = MyUtils.getNowDate();
        } else {
            cachedTime.Add(url, MyUtils.getNowDate());
        }
    }

    /// <summary>
    /// get cachedData to avoid sending request repeatedly
    /// </summary>
    private JsonData getCachedData(string url, int cacheTime = API_CACHE_TIME)
    {
        // A hit needs both the payload and its time. The key is the full URL including its query
        // string, so each distinct index, page or filter set is a separate entry with its own age.
        if (cachedData.ContainsKey(url) && cachedTime.ContainsKey(url)) {
            DateTime time = cachedTime[url];
            // The age is a float compared with an int limit using strict less-than. With the
            // default 300, an entry 299.5 seconds old is returned, while one exactly 300 seconds
            // old is treated as a miss and the caller sends a fresh request.
            float elapsed = MyUtils.getElapsedSeconds(time);
            if (elapsed < cacheTime) {
                return cachedData[url];
            }
        }
        // Null means either no entry or an expired one. Expired entries are not removed here; they
        // stay until the next successful cacheData call for that URL overwrites them.
        return null;
    }

    /// <summary>
    /// clear the cached data that has been cached before
    /// </summary>
    private void clearCachedData(string url)
    {
        // Removes an entry only when both halves exist, which keeps the payload and time
        // dictionaries holding the same keys.
        if (cachedData.ContainsKey(url) && cachedTime.ContainsKey(url)) {
            cachedData.Remove(url);
            cachedTime.Remove(url);
        }
    }


    #endregion



    #region 公開method

    /// <summary>
    /// 進行log，如果目前為DEBUG MODE，則log訊息，反之則不動作
    /// </summary>
    public void log(string str)
    {
        // DEBUG_LOG is a constant false, so this method prints nothing unless that constant is
        // changed. The warning and error helpers below always forward to MyUtils, whatever
        // DEBUG_LOG holds.
        if (DEBUG_LOG) {
            Debug.Log(str);
        }
    }


    /// <summary>
    /// 進行log warning
    /// </summary>
    public void logWarning(string str)
    {
        MyUtils.logWarning(str);
    }


    /// <summary>
    /// 進行log error
    /// </summary>
    public void logError(string str)
    {
        MyUtils.logError(str);
    }


    #endregion


    /// <summary>
    /// request完成後的callback
    /// </summary>
    public delegate void SendRequestCallback(bool result, int respCode = -1, JsonData data = null);


    #region http api相關

    /// <summary>
    /// Requests service info with the platform string placed straight into the path. The callback
    /// is optional: without one the request is still sent and the side effect on ServerInfo still
    /// happens, but the outcome is not reported.
    /// </summary>
    public void loadServiceInfo(string platform, SendRequestCallback callback = null)
    {
        string uri = "/service_info/" + platform;
        string targetUrl = getConnURL(uri);

        // A null body is passed. The first lambda handles any parsed server reply, whatever its
        // code; the second runs on a transport error, and its error argument is not examined.
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // parse server time string to Datetime
                string timeStr = resp["time"].AsString;
                // Before any callback runs, MyUtils.parseTimestamp turns the envelope's time
                // string into the server clock stored on the shared ServerInfo singleton. This
                // runs only when the code is 0, and it runs even when no callback was given, so
                // later code can rely on systemTime after a successful load.
                Singleton<ServerInfo>.Instance.systemTime = MyUtils.parseTimestamp(timeStr);

                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                // A server-side failure logs the code and message as a warning and passes the code
                // on without data. Callers can compare it with constants such as
                // RESP_CODE_BLACKLIST or RESP_CODE_WRONG_API_VERSION.
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              // A transport failure has no server code, so -1 (RESP_CODE_UNKNOWN) is reported. The
              // argument checks in other methods return the same value, so a caller cannot tell
              // the two cases apart by the code alone.
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Loads news with the platform sent as a query parameter on the "/news/" path. Unlike
    /// loadServiceInfo, it does not touch ServerInfo.
    /// </summary>
    public void loadNews(string platform, SendRequestCallback callback = null)
    {
        string uri = "/news/?platform=" + platform;
        string targetUrl = getConnURL(uri);

        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else if (respCode == RESP_CODE_NO_DATA) {
                // callback
                if (callback != null) {
                    // A reply with RESP_CODE_NO_DATA (3) still reports false with code 3, but
                    // skips the warning that the final branch writes. A caller that checks for 3
                    // can treat it as an empty list instead of an error.
                    callback(false, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Posts a redeem code as the single field "code". Unlike the authenticated calls, it sends no
    /// uid, access token or timestamp.
    /// </summary>
    public void sendRedeemCode(string code, SendRequestCallback callback = null)
    {
        // make json data for posting request
        JsonData postData = new JsonData();
        // Setting a key on a fresh JsonData turns it into a JSON object, and ToJson below gives
        // the request body text, here {"code": ...}. Every body in this class is built this way.
        postData["code"] = new JsonData(code);
        string jsonPostData = postData.ToJson();

        // prepare target URL
        string uri = "/api/redeem_code";
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // alert on error
          MyScene currentScene = Singleton<GameManager>.Instance.getCurrScene();
          // Only a transport error makes this method alert the user itself. It shows the
          // S_ALERT_REDEEM_CODE_FAILED text on the current scene when GameManager has one, plays
          // the "error" sound, and still calls back with RESP_CODE_UNKNOWN. A server reply with a
          // non-zero code gets no alert here; only the callback learns of it.
          if (currentScene != null) {
              currentScene.alert("S_ALERT_REDEEM_CODE_FAILED");
          }

          SoundManager.play("error");

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    //<--- api/node ------------------------------------------------------->

    public void checkUserIdExist(string userId, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId)) {
            // A null or empty id stops the call before any request: a warning is logged and, if a
            // callback was given, it gets false with RESP_CODE_UNKNOWN. The later argument checks
            // in this class follow the same pattern.
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/exist/" + userId;
        // The id is appended to the path as it stands. "/player/exist/" plus an id "abc" requests
        // the host followed by "/player/exist/abc".
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    // Only the verdict is reported. Success passes no data, so the callback's data
                    // argument keeps its default null and code 0 means the id exists on the
                    // server.
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Registers a player by posting uid, the raw token, email, device id, the platform name and a
    /// timestamp that the caller supplies. Unlike loginUser, it neither derives an access token nor
    /// reads the clock itself.
    /// </summary>
    public void registerUser(string userId, string token, string email, string deviceId, Const.Platform platform, string timestamp, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(timestamp)) {
            // Only userId, token and timestamp are required. email and deviceId are not checked
            // before they go into the body.
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/register";
        string targetUrl = getConnURL(uri);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["token"] = new JsonData(token);
        postData["email"] = new JsonData(email);
        postData["device_id"] = new JsonData(deviceId);
        // The enum member's name is sent in lower case; loginUser uses the same form.
        // createTransactionRecord sends its platform name without lowering, so the server sees two
        // spellings across these calls.
        postData["platform"] = new JsonData(platform.ToString().ToLower());
        postData["timestamp"] = new JsonData(timestamp);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Logs in without sending the raw token. GameManager.generateAccessToken derives access_token
    /// from userId and token, and the body adds device id, the lower-cased platform name and the
    /// current time string.
    /// </summary>
    public void loginUser(string userId, string token, string deviceId, Const.Platform platform, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/login";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        // The time string is taken from MyUtils.getNow just before the body is built and is sent
        // alongside access_token. If the server rejects either value, the callback receives a
        // failure code such as RESP_CODE_VERIFY_ACCESS_TOKEN_FAILED or
        // RESP_CODE_VERIFY_TIMESTAMP_FAILED.
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["device_id"] = new JsonData(deviceId);
        postData["platform"] = new JsonData(platform.ToString().ToLower());
        postData["timestamp"] = new JsonData(timeStr);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Sends the same authentication fields as loginUser plus device id, without the platform.
    /// Success carries no data.
    /// </summary>
    public void logoutUser(string userId, string token, string deviceId, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/logout";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["device_id"] = new JsonData(deviceId);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Uploads the whole save. Besides a non-empty uid and token, GameData.instance must exist, or
    /// the call stops with RESP_CODE_UNKNOWN before anything is serialized.
    /// </summary>
    public void saveRecord(string userId, string token, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || GameData.instance == null) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/save";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        // The save is serialized with ToJson and assigned as a string, which JsonData converts
        // implicitly. The "data" field therefore holds the save as quoted, escaped JSON text
        // inside the body, not as a nested object, whereas party_data and monster_data elsewhere
        // nest real JSON.
        postData["data"] = GameData.instance.toJSON().ToJson();
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// pkey must be positive. A value of 0 or below is rejected with RESP_CODE_UNKNOWN before any
    /// request, alongside the usual uid and token checks.
    /// </summary>
    public void loadRecord(string userId, string token, int pkey, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || pkey <= 0) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/load";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        // pkey is sent as a JSON number. On success the callback receives the stored record from
        // the reply's data node.
        postData["pkey"] = new JsonData(pkey);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Only userId is checked here. An empty or null token still goes to generateAccessToken and
    /// the request is sent.
    /// </summary>
    public void loadRecordList(string userId, string token, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/player/records";
        string targetUrl = getConnURL(uri);
        
        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    //<--------  arena相關
    public void registerArenaParty(string userId, string token, ArenaChallenge challenge, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || challenge == null) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/register";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        // Registers a party for the arena. The body carries the app version from
        // MyUtils.getCurrVersion, the challenge's rule and category as integers, and the party
        // monsters as nested JSON from getMonstersJsonData. challenge must be non-null, which the
        // check above enforces.
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["app_version"] = new JsonData(currentVersion);
        // Enums are cast to int, so the server receives numbers, not names. loadArenaOpponents and
        // getRankingList send the same casts, so reordering or inserting enum members without
        // explicit values changes what all three send.
        postData["rule"] = new JsonData((int)challenge.rule);
        postData["category"] = new JsonData((int)challenge.category);
        // party_data is assigned a JsonData value, so it nests as structured JSON in the body,
        // unlike the string-encoded "data" field sent by saveRecord.
        postData["party_data"] = challenge.getMonstersJsonData();
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    /// <summary>
    /// Views one challenge through pkey in the query string. There is no uid, no token and no
    /// argument check, so any int, including 0 or a negative, is sent.
    /// </summary>
    public void viewArenaChallenge(int pkey, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/arena/view_challenge?pkey=" + pkey;
        string targetUrl = getConnURL(uri);
        
        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// testMode defaults to 0 and is sent as an int in test_mode. The callback comes after it, so a
    /// caller passing a callback by position must also pass testMode, or must name the callback
    /// argument.
    /// </summary>
    public void loadArenaChallenge(string userId, string token, int testMode = 0, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/load_challenge";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["test_mode"] = new JsonData(testMode);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// The callback is the fourth parameter and the optional target uid the fifth. The challenge
    /// supplies only rule and category; its pkey is not sent.
    /// </summary>
    public void loadArenaOpponents(string userId, string token, ArenaChallenge challenge, SendRequestCallback callback = null, string targetOpponentUid = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || challenge == null) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/get_opponents";
        // The target is added as the only query parameter, and only when it is not null. An empty
        // string still adds "?target=" with no value; without a target the path is just
        // "/arena/get_opponents".
        if (targetOpponentUid != null) {
            uri += "?target=" + targetOpponentUid;
        }
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["rule"] = new JsonData((int)challenge.rule);
        postData["category"] = new JsonData((int)challenge.category);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Checks userId and token, but the body reads challenge.pkey, so challenge must be non-null
    /// for the request to be built. Success carries no data.
    /// </summary>
    public void abandonArenaChallenge(string userId, string token, ArenaChallenge challenge, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/abandon_challenge";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["pkey"] = new JsonData(challenge.pkey);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Sends only challenge.pkey with the usual uid, access token and timestamp, so challenge must
    /// be non-null. Success carries no data.
    /// </summary>
    public void beginArenaFight(string userId, string token, ArenaChallenge challenge, ArenaChallenge opponentData, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/begin_fight";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);
        string currentVersion = MyUtils.getCurrVersion();

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["pkey"] = new JsonData(challenge.pkey);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Reports a finished arena battle. Victory is sent as 1 or 0, battleTime as an int, and the
    /// app version is included. The opponent's uid and nickname are copied from opponentData, so
    /// both challenge and opponentData must be non-null.
    /// </summary>
    public void createArenaRecord(string userId, string token, bool bVictory, int battleTime, ArenaChallenge challenge, ArenaChallenge opponentData, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/create_record";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);
        string currentVersion = MyUtils.getCurrVersion();

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["pkey"] = new JsonData(challenge.pkey);
        postData["victory"] = new JsonData(bVictory ? 1 : 0);
        postData["app_version"] = new JsonData(currentVersion);
        postData["opponent_uid"] = new JsonData(opponentData.uid);
        postData["opponent_nickname"] = new JsonData(opponentData.nickname);
        postData["battle_time"] = new JsonData(battleTime);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    callback(true, respCode);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Always asks for Rule.Ranking; only uid, category, page and the search flag vary. Everything
    /// goes into the query string and no body is posted.
    /// </summary>
    public void getRankingList(string uid, ArenaChallenge.Category category, int page, bool bSearch, SendRequestCallback callback = null)
    {
        ArenaChallenge.Rule targetRule = ArenaChallenge.Rule.Ranking;

        // prepare target URL
        string uri = "/arena/get_ranking_list?v=1&uid=" + uid + "&rule=" + (int)targetRule + "&category=" + (int)category + "&page=" + page + "&search=" + ((bSearch)? 1 : 0);
        // For example, uid "u1", a category whose int is 2, page 0 and bSearch true give
        // "/arena/get_ranking_list?v=1&uid=u1&rule=R&category=2&page=0&search=1", where R is the
        // int value of Rule.Ranking. The values are inserted without escaping.
        string targetUrl = getConnURL(uri);
        
        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    /// <summary>
    /// page and type default to 0 and form the query together with uid. A callback passed by
    /// position must come after both values, or be given by name.
    /// </summary>
    public void getArenaHistoryList(string uid, int page = 0, int type = 0, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/arena/get_record_list?uid=" + uid + "&page=" + page + "&type=" + type;
        string targetUrl = getConnURL(uri);
        
        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Lists arena rewards for the uid in the query. There is no argument check, so an empty uid
    /// still sends "uid=" with no value.
    /// </summary>
    public void getArenaRewardList(string uid, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/arena/get_reward_list?uid=" + uid;
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Claims the reward chosen by pkey. Unlike loadRecord, pkey is not range-checked, and on
    /// success the reply's data node is passed to the callback.
    /// </summary>
    public void cliamArenaReward(string userId, string token, int pkey, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/arena/claim_reward";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["pkey"] = new JsonData(pkey);
        string jsonPostData = postData.ToJson();
        
        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }
    //------->


    //< action history ------------------------------------------------->
    public void retrievePWTransaction(string userId, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/transaction/retrieve_pwtrans?uid=" + userId;
        // The uid goes into the query string. A null or empty uid was already rejected above.
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    /// <summary>
    /// Answers a yes/no question through the callback's result flag: code 0 means true and any
    /// other code means false. The server code is attached, and no data is passed.
    /// </summary>
    public void hasPWTransactionFullVersion(string userId, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/transaction/is_pwtrans_full_version?uid=" + userId;
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // callback
            if (callback != null) {
                // No warning and no log() call happen on this path, so a false answer is reported
                // silently. A transport error still maps to RESP_CODE_UNKNOWN below.
                callback(isSuccess(resp), respCode);
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    /// <summary>
    /// Records an in-app purchase. The body copies platform, guid, product id and name, currency,
    /// price, price string and amount from the IAPTransaction, so transaction must be non-null.
    /// </summary>
    public void createTransactionRecord(string userId, string token, IAPTransaction transaction, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token)) {
            // A missing uid or token skips the request with its own warning text, but the callback
            // still receives the same RESP_CODE_UNKNOWN as the other argument checks.
            logWarning("there is no userId or token, skip sending request to server.");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/transaction/";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        // platform is sent through ToString without ToLower, unlike the login and register calls.
        // price is converted to its string form below instead of being sent as a JSON number.
        postData["platform"] = new JsonData(transaction.platform.ToString());
        postData["guid"] = new JsonData(transaction.guid);
        postData["product_id"] = new JsonData(transaction.productId);
        postData["product_name"] = new JsonData(transaction.productName);
        postData["currency"] = new JsonData(transaction.currency);
        postData["price"] = new JsonData(transaction.price.ToString());
        postData["price_string"] = new JsonData(transaction.priceStr);
        postData["amount"] = new JsonData(transaction.amount);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //------->

    //<---- i18n api ---------------------------------------------------------->

    public void getLanguageList(SendRequestCallback callback = null)
    {
        // Fetches the list of available languages. There are no arguments, no checks and no cache,
        // so every call reaches the server.
        string uri = "/game_text/listall";
        string targetUrl = getConnURL(uri);

        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    public void getLanguageData(string locale, SendRequestCallback callback = null)
    {
        // The locale is appended to the path as it stands. "en" requests "/game_text/get/en".
        string uri = "/game_text/get/" + locale;
        string targetUrl = getConnURL(uri);

        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //---->

    //<--- account ------------------------------------------------------------>
    /// forget login
    public void sendForgetLoginEmail(string email, SendRequestCallback callback = null)
    {
        // Posts the email together with the language code from UserPref.getLanguageCode. The email
        // is not checked here, and success passes the reply's data node.
        string uri = "/player/forget_login";
        string targetUrl = getConnURL(uri);

        JsonData postData = new JsonData();
        postData["email"] = new JsonData(email);
        postData["lang"] = new JsonData(UserPref.getLanguageCode());
        string jsonPostData = postData.ToJson();

        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);
            
            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }           
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }
    //------->

    //<--- stock ------------------------------------------------------------>
    //載入股價資料
    public void loadStockData(SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/api/load_stocks";
        // Uses the shared cache with the default 300-second window. The full URL is the key, and
        // this path has no query string, so every caller shares one entry.
        string url = getConnURL(uri);

        // check whether data is cached
        JsonData cachedData = getCachedData(url);
        // This local named cachedData hides the dictionary field of the same name inside this
        // method; the field itself is reached only through getCachedData and cacheData.
        if (cachedData != null) {
            // reload data immediately
            if (callback != null) {
                // On a hit the callback runs before loadStockData returns, with code 0 and the
                // stored payload, and no request is sent.
                callback(true, RESP_CODE_SUCCESS, cachedData);
            }
            return;
        }

        // send
        MyHttpRequest.send(url, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // parse server time string to Datetime
                string timeStr = resp["time"].AsString;
                // The server clock on ServerInfo is refreshed only when a network reply succeeds.
                // A cache hit above leaves systemTime unchanged.
                Singleton<ServerInfo>.Instance.systemTime = MyUtils.parseTimestamp(timeStr);

                // get response data
                JsonData data = getData(resp);

                // cache the request
                cacheData(url, data);

                // callback
                if (callback != null) {
                    // Only successful payloads are cached. A failure stores nothing, so the next
                    // call asks the server again.
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// The index is part of the URL and so part of the cache key: index 3 and index 4 are cached
    /// and expire independently, each with the default 300 seconds.
    /// </summary>
    public void loadStockHistory(int index, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/api/load_stock_history?index=" + index;
        string url = getConnURL(uri);

        // check whether data is cached
        JsonData cachedData = getCachedData(url);
        if (cachedData != null) {
            // reload data immediately
            if (callback != null) {
                callback(true, RESP_CODE_SUCCESS, cachedData);
            }
            return;
        }

        // send
        MyHttpRequest.send(url, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // get response data
                JsonData data = getData(resp);

                // cache the request
                cacheData(url, data);

                // callback
                if (callback != null) {
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //------->

    //<--- cust_image ------------------------------------------------------------>
    public void uploadCustImageMonster(string uid, Monster m, SendRequestCallback callback = null)
    {
        // upload
        string filePath = m.getCustImageFilePath();
        // Builds the form fields: monster_type is sent as the enum's integer text and
        // monster_style through ToString. The uid travels as a form field and also as
        // uploadImageFile's uid argument, which there only gates the request.
        Dictionary<string, string> paramDic = new Dictionary<string, string>();
        paramDic.Add("uid", uid);
        paramDic.Add("monster_type", ((int)m.type).ToString());
        paramDic.Add("monster_style", m.style.ToString());
        // The file path comes from the monster itself. If it is null or empty, uploadImageFile
        // sends nothing.
        uploadImageFile("/api/upload_cust_image_monster", uid, filePath, paramDic, callback);
    }

    /// <summary>
    /// Sends the file and the fields with MyHttpRequest.sendFormPost instead of a JSON body.
    /// paramDic may be null, and success passes no data.
    /// </summary>
    public void uploadImageFile(string uri, string uid, string filePath, Dictionary<string, string> paramDic = null, SendRequestCallback callback = null)
    {
        // check
        if (!string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(filePath)) {
            // prepare target URL
            string targetUrl = getConnURL(uri);

            // send
            MyHttpRequest.sendFormPost(targetUrl, filePath, paramDic, (responsedData) => {
                JsonData resp = parseResponsedData(responsedData);
                int respCode = getResponsedCode(resp);
                string message = getResponsedMessage(resp);

                // log
                log("responsed data: " + resp.ToJson());

                // fail / success
                if (isSuccess(resp)) {
                    // callback
                    if (callback != null) {
                        callback(true, respCode);
                    }
                } else {
                    logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                    if (callback != null) {
                        callback(false, respCode);
                    }
                }
            }, (error) => {

              // callback
              if (callback != null) {
                  callback(false, RESP_CODE_UNKNOWN);
              }
            });
        }
        // error
        else {
            // When uid or filePath is null or empty, only this warning is written; the callback is
            // not called on this path.
            logWarning("uid or filePath is null!");
        }
    }

    /// <summary>
    /// Every filter goes into the query string, so each combination of uid, page, category, sorting
    /// and author is cached as a separate entry.
    /// </summary>
    public void loadAllCustImageMonsters(string uid, int page, int category, int sortingMode, string author, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/api/load_all_cust_image_monsters?uid=" + uid + "&page=" + page + "&category=" + category + "&sorting=" + sortingMode + "&author=" + author;
        string url = getConnURL(uri);

        // check whether data is cached
        JsonData cachedData = getCachedData(url, 60);
        // This list uses a 60-second window instead of the default 300. A repeat 45 seconds later
        // is served from the cache, while one 61 seconds later goes to the server.
        if (cachedData != null) {
            // reload data immediately
            if (callback != null) {
                callback(true, RESP_CODE_SUCCESS, cachedData);
            }
            return;
        }

        // send
        MyHttpRequest.send(url, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // get response data
                JsonData data = getData(resp);

                // cache the request
                cacheData(url, data);

                // callback
                if (callback != null) {
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    /// <summary>
    /// Requires authorUid and filename. pkey and uid are sent without being checked, and success
    /// passes the reply's data node.
    /// </summary>
    public void downloadCustImageMonster(int pkey, string uid, string authorUid, string filename, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(authorUid) || string.IsNullOrEmpty(filename)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/api/download_cust_image_monster";
        string targetUrl = getConnURL(uri);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["pkey"] = new JsonData(pkey);
        postData["uid"] = new JsonData(uid);
        postData["author"] = new JsonData(authorUid);
        postData["filename"] = new JsonData(filename);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //------->

    //<--- new download ------------------------------------------------------------>
    public void countCustImageMonsterNewDownloads(string uid, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(uid)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }
        
        // prepare target URL
        string uri = "/api/count_cust_image_monsters_new_download?uid=" + uid;
        // Counts new downloads for the uid in the query. retrieveCustImageMonsterNewDownloads
        // below uses the same check and callback shape on a different path.
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    public void retrieveCustImageMonsterNewDownloads(string uid, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(uid)) {
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }
        
        // prepare target URL
        string uri = "/api/retrieve_cust_image_monsters_new_download?uid=" + uid;
        // Same shape as the count request above, but this path returns the download entries
        // themselves in the data node.
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //------->

    //<--------  challenge相關
    public void createHeroChallenge(string userId, string token, Monster hero, SendRequestCallback callback = null)
    {
        // check parameter
        if (string.IsNullOrEmpty(userId)) {
            // Only an empty or null userId is rejected. token is not checked, and hero must be
            // non-null because its fields are read when the body is built.
            logWarning("parameter is wrong!");
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
            return;
        }

        // prepare target URL
        string uri = "/challenge/";
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["app_version"] = new JsonData(currentVersion);
        // monster_data nests hero.toJSON() as a JsonData value. hero_type, level and hp are also
        // sent as separate numbers, with hp taken from hero.maxHp.
        postData["monster_data"] = hero.toJSON();
        postData["hero_type"] = new JsonData((int)hero.type);
        postData["level"] = new JsonData(hero.level);
        postData["hp"] = new JsonData(hero.maxHp);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void loadHeroChallengeList(List<int> joinedPkeyList, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/challenge/";
        // The pkey list is serialized by MyJsonObject.List2JsonArray and ToJson, then placed in
        // the query as joined_pkey_list exactly as that text reads.
        string post = MyJsonObject.List2JsonArray<int>(joinedPkeyList).ToJson();
        uri += "?joined_pkey_list=" + post;
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void loadHeroChallengeData(string uid, int pkey, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/challenge/" + pkey + "?uid=" + uid;
        // pkey goes into the path and uid into the query. For example, pkey 12 and uid "u1" give
        // "/challenge/12?uid=u1".
        string targetUrl = getConnURL(uri);

        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void updateMonsterData(string userId, string token, Monster m, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/update_monster_data";
        // There is no argument check. m must be non-null, because its full JSON is nested under
        // monster_data together with the app version and the authentication fields.
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["app_version"] = new JsonData(currentVersion);
        postData["monster_data"] = m.toJSON();
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void createChallengeRecord(string userId, string token, int challengePkey, int causedDmg, int battleTime, List<Monster> monsters, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/challenge/create_record";
        // Reports a hero-challenge battle by the challenge's pkey, the damage dealt and the battle
        // time. The monsters list is converted to a JSON array by MyJsonObject.List2JsonArray.
        // Nothing is checked before sending.
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["challenge_pkey"] = new JsonData(challengePkey);
        postData["caused_damage"] = new JsonData(causedDmg);
        postData["battle_time"] = new JsonData(battleTime);
        postData["monsters"] = MyJsonObject.List2JsonArray<Monster>(monsters);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }
    //------->

    //<--  friend API  -->

    public void addFriend(string userId, string token, string targetUid, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/add_friend";
        // addFriend, removeFriend and acceptFriend post the same body: uid, access token,
        // timestamp and friend_uid. They differ only in the path, and none of them checks its
        // arguments.
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["friend_uid"] = new JsonData(targetUid);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void removeFriend(string userId, string token, string targetUid, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/remove_friend";
        // Same body as addFriend; only the path differs. Success passes the reply's data node.
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["friend_uid"] = new JsonData(targetUid);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void acceptFriend(string userId, string token, string targetUid, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/accept_friend";
        // Same body as addFriend, sent to the accept path. Success passes the reply's data node.
        string targetUrl = getConnURL(uri);

        // get time string for encoding
        string timeStr = MyUtils.getNow();
        string currentVersion = MyUtils.getCurrVersion();
        string accessToken = GameManager.generateAccessToken(userId, token);

        // make json data for posting request
        JsonData postData = new JsonData();
        postData["uid"] = new JsonData(userId);
        postData["access_token"] = new JsonData(accessToken);
        postData["timestamp"] = new JsonData(timeStr);
        postData["friend_uid"] = new JsonData(targetUid);
        string jsonPostData = postData.ToJson();

        // send
        MyHttpRequest.send(targetUrl, jsonPostData, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }

    public void getFriends(string userId, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/friends?uid=" + userId;
        // Requests the friend list for the uid given in the query. On success the data node is
        // passed to the callback.
        string url = getConnURL(uri);

        // send
        MyHttpRequest.send(url, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);

            // log
            log("responsed data: " + resp.ToJson());

            // fail / success
            if (isSuccess(resp)) {
                // get response data
                JsonData data = getData(resp);

                // cache the request
                cacheData(url, data);

                // callback
                if (callback != null) {
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

          // callback
          if (callback != null) {
              callback(false, RESP_CODE_UNKNOWN);
          }
        });
    }

    public void getPendingFriends(string userId, SendRequestCallback callback = null)
    {
        // prepare target URL
        string uri = "/player/pending_friends?uid=" + userId;
        // Lists pending friend requests for the uid in the query. There is no argument check, so
        // an empty uid still sends "uid=" with no value.
        string targetUrl = getConnURL(uri);
        
        // send
        MyHttpRequest.send(targetUrl, null, (responsedData) => {
            JsonData resp = parseResponsedData(responsedData);
            int respCode = getResponsedCode(resp);
            string message = getResponsedMessage(resp);
            
            // log
            log("responsed data: " + resp.ToJson());
            
            // fail / success
            if (isSuccess(resp)) {
                // callback
                if (callback != null) {
                    JsonData data = getData(resp);
                    callback(true, respCode, data);
                }
            } else {
                logWarning("call API failed >>> code: " + respCode + ", message: " + message);
                if (callback != null) {
                    callback(false, respCode);
                }
            }
        }, (error) => {

            // callback
            if (callback != null) {
                callback(false, RESP_CODE_UNKNOWN);
            }
        });
    }
    //-->

    #endregion


}
