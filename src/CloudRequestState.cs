/*
 * Wraps the outcome of a BestHTTP request into one result object holding the request state, URL
 * and method, and the server's status code, message, body text and success flag. When no response
 * arrived, the constructor sets -9999 and a fixed message instead. The parameterless constructor
 * reports 200 and success for a request that was not sent. A static map keyed by request hash code
 * holds per-request error records, and OnSuccess clears the record of a finished request.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

/// <summary>
/// 云端请求的状态
/// </summary>
public class CloudRequestState
{
    /// <summary>
    /// 构造函数
    /// </summary>
    public CloudRequestState(HTTPRequest request, HTTPResponse response)
    {
        this.State = request.State;
        this.Url = request.Uri.ToString();
        this.Method = request.MethodType.ToString();

        // The body is decoded as UTF-8 text and kept only in debug mode, so RequestData stays null
        // otherwise or when no raw data was set.
        if (CloudInitializing.Instance.IsDebug && request.RawData != null)
        {
            this.RequestData = System.Text.Encoding.UTF8.GetString(request.RawData, 0, request.RawData.Length);
        }

        // Either branch below overwrites -1, giving the real status code or -9999 when the server
        // could not be reached.
        ResponseCode = -1;
        if(response != null)/// 请求已经发送到服务器
        {
            ResponseCode = response.StatusCode;
            Message = response.Message;
            DataText = response.DataAsText;
            ResponseSuccess = response.IsSuccess;
        }
        else
        {
            CloudLog.Log("dev--[kiicloud] can't connect server! " + request.Uri.ToString());
            ResponseCode = -9999;
            this.Message = "can't connect server!";
            ResponseSuccess = false;       
        }            
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    public CloudRequestState()
    {
        // A skipped upload looks like a 200 success to callers, while Url, Method, Message and
        // DataText stay null.
        ResponseCode = 200;
        ResponseSuccess = true;
        CloudLog.Log("[kiicloud] request need't to upload server!");
    }

    /// <summary>
    /// 请求的状态
    /// </summary>
    public HTTPRequestStates State
    {
        get;
        set;
    }

    /// <summary>
    /// 云端反馈的请求代码
    /// </summary>
    public int ResponseCode
    {
        get;
        set;
    }

    /// <summary>
    /// 云端反馈的消息
    /// </summary>
    public string Message
    {
        get;
        set;
    }

    /// <summary>
    /// 是否云端成功
    /// </summary>
    public bool ResponseSuccess
    {
        get;
        set;
    }

    /// <summary>
    /// 请求的url地址
    /// </summary>
    public string Url
    {
        get;
        set;
    }

    /// <summary>
    /// 请求的类型
    /// </summary>
    public string Method
    {
        get;
        set;
    }

    /// <summary>
    /// 请求的数据
    /// </summary>
    public string RequestData
    {
        get;
        set;
    }

    /// <summary>
    /// 云端反馈的Json字符串
    /// </summary>
    public string DataText
    {
        get;
        set;
    }

    /// <summary>
    /// 云端请求出错错误代不成功
    /// </summary>
    public static void OnError(HTTPRequest request)
    {        
    }

    /// <summary>
    /// 云端请求成功后的处理
    /// </summary>
    public static void OnSuccess(HTTPRequest request)
    {
        // Removing a key that is not in the map has no effect.
        int key = request.GetHashCode();
        m_errorMap.Remove(key);
    }

    /// <summary>
    /// 云端错误
    /// </summary>
    private class CloudError
    {
        public CloudError()
        {
        }

        /// <summary>
        /// 出错的请求
        /// </summary>
        public HTTPRequest Request
        {
            get;
            set;
        }
         
        /// <summary>
        /// 请求重试的次数
        /// </summary>
        public int RetryCount
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 云端错误记录
    /// </summary>
    private static Dictionary<int, CloudError> m_errorMap = new Dictionary<int, CloudError>();
}
