/*
 * Calls a named server-code endpoint with a POST request and hands the parsed JSON reply to a
 * callback. The constructor copies the app ID, key, token, server type and URL from the
 * CloudInitializing singleton into HeadPars. Execute passes HeadPars to HeadLoader to set the
 * headers before sending. The response handler wraps the outcome in a CloudRequestState and calls
 * the callback with the parsed object, or with null on failure.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using BestHTTP;

/// <summary>
/// 服务器代码功能，需要在控制台中创建service， 使用kii的jAVASCRIPT编写
/// </summary>
public class CloudServerCodeEntry
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public CloudServerCodeEntry()
    {
        HeadParameters headPars = new HeadParameters();
        headPars.AppId = CloudInitializing.Instance.AppID;
        headPars.Appkey = CloudInitializing.Instance.AppKey;
        headPars.Token = CloudInitializing.Instance.Token;
        headPars.ServerType = CloudInitializing.Instance.ServerType;
        headPars.Url = CloudInitializing.Instance.Url;
        this.HeadPars = headPars;
    }

    /// <summary>
    /// 加载的ｕｒｌ头部
    /// </summary>
    public HeadParameters HeadPars
    {
        get;
        set;
    }

    /// <summary>
    /// 执行服务器端的方法
    /// </summary>
    /// <param name="serverPoint">服务器的端口（先创建服务器端点)</param>
    /// <param name="paras">参数</param>
    public void Execute(string serverPoint, JObject paras = null, Action<JObject, CloudRequestState> callback = null)
    {
        // The URL is built from CloudInitializing directly, not from HeadPars; for example, base
        // B, app ID A and endpoint E give B/api/apps/A/server-code/versions/current/E.
        string url = string.Format("{0}/api/apps/{1}/server-code/versions/current/{2}", CloudInitializing.Instance.Url, CloudInitializing.Instance.AppID, serverPoint);

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                CloudRequestState requestState = new CloudRequestState(req, resp);
                if (requestState.ResponseSuccess)/// 成功
                {
                    // Parsing throws on a body that is not a JSON object, and the catch below then
                    // logs it without calling the callback.
                    JObject jsonObject = JObject.Parse(resp.DataAsText);                   
                    if (callback != null)
                    {
                        callback(jsonObject, requestState);
                    }
                }
                else if (callback != null)
                {
                    callback(null, requestState);
                }

                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });

        HeadLoader.Instance.SetServerEndPointHead(request, this.HeadPars);

        if (paras != null)
        {
            // With null paras the POST goes out with no body.
            request.RawData = System.Text.Encoding.UTF8.GetBytes(paras.ToString());
        }

        HTTPManager.SendRequest(request);                        
    }
}
