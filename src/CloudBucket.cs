using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// A bucket of objects on the cloud server, shared by the application or owned by the user.
/// </summary>
public class CloudBucket
{
    public CloudBucket(string name, BucketScope scope)
    {
        Name = name;
        Scope = scope;
    }

    public string Name { get; private set; }

    public BucketScope Scope { get; private set; }

    /// <summary>The bucket's address, e.g. .../api/apps/{AppID}/buckets/{Name}.</summary>
    public string Url
    {
        get
        {
            if (Scope == BucketScope.User)
            {
                return CloudHttp.AppUrl("/users/me/buckets/" + Name);
            }
            return CloudHttp.AppUrl("/buckets/" + Name);
        }
    }

    /// <summary>A new object of this bucket; it is on the server once saved.</summary>
    public CloudObject CreateNewObj()
    {
        return new CloudObject(this);
    }

    /// <summary>The objects that meet the query; an empty list when the request failed.</summary>
    public void Query(CloudQuery query, Action<List<CloudObject>, CloudRequestState> callback)
    {
        CloudHttp.Send(HTTPMethods.Post, Url + "/query", "application/vnd.kii.QueryRequest+json", query.ToJson(), (json, state) =>
        {
            List<CloudObject> list = new List<CloudObject>();
            JArray results = state.ResponseSuccess && json != null ? json["results"] as JArray : null;
            if (results != null)
            {
                foreach (JToken result in results)
                {
                    CloudObject obj = CreateNewObj();
                    obj.Read(result as JObject);
                    list.Add(obj);
                }
            }
            if (callback != null)
            {
                callback(list, state);
            }
        });
    }
}
