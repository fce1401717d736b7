using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

/// <summary>
/// An object of a cloud bucket: its fields (the indexer), its id once saved, and a file body.
/// </summary>
public class CloudObject
{
    private readonly CloudBucket m_bucket;
    private JObject m_data = new JObject();

    public CloudObject(CloudBucket bucket)
    {
        m_bucket = bucket;
        ObjectId = string.Empty;
        Body = new ObjectBody(this);
    }

    /// <summary>The server's id of the object; empty until it is saved.</summary>
    public string ObjectId { get; private set; }

    /// <summary>The object's file body.</summary>
    public ObjectBody Body { get; private set; }

    public JToken this[string key]
    {
        get { return m_data[key]; }
        set { m_data[key] = value; }
    }

    public string Url
    {
        get { return m_bucket.Url + "/objects/" + ObjectId; }
    }

    public string GetString(string key)
    {
        JToken value = m_data[key];
        return value == null || value.Type == JTokenType.Null ? string.Empty : value.ToString();
    }

    /// <summary>Creates the object on the server, or updates it once it has an id.</summary>
    public void Save(Action<CloudObject, CloudRequestState> callback)
    {
        HTTPMethods method = string.IsNullOrEmpty(ObjectId) ? HTTPMethods.Post : HTTPMethods.Put;
        string url = string.IsNullOrEmpty(ObjectId) ? m_bucket.Url + "/objects" : Url;
        CloudHttp.Send(method, url, "application/json", m_data, (json, state) =>
        {
            if (state.ResponseSuccess && json != null && json["objectID"] != null)
            {
                ObjectId = (string)json["objectID"];
            }
            if (callback != null)
            {
                callback(this, state);
            }
        });
    }

    public void Delete(Action<CloudRequestState> callback)
    {
        CloudHttp.Send(HTTPMethods.Delete, Url, null, (byte[])null, (json, state) =>
        {
            if (callback != null)
            {
                callback(state);
            }
        });
    }

    /// <summary>Takes the fields of an object from the server's JSON (its id is "_id").</summary>
    public void Read(JObject json)
    {
        if (json == null)
        {
            return;
        }
        m_data = (JObject)json.DeepClone();
        JToken id = json["_id"];
        if (id != null)
        {
            ObjectId = (string)id;
        }
    }

    /// <summary>
    /// The file body of a cloud object: uploaded as bytes, then published to get a public address.
    /// </summary>
    public class ObjectBody
    {
        private readonly CloudObject m_owner;

        public ObjectBody(CloudObject owner)
        {
            m_owner = owner;
        }

        /// <summary>Uploads a JPEG picture as the body; the callback gets the object and the state.</summary>
        public void UploadImgBody(byte[] bytes, Action<CloudObject, CloudRequestState> callback)
        {
            CloudHttp.Send(HTTPMethods.Put, m_owner.Url + "/body", "image/jpeg", bytes, (json, state) =>
            {
                if (callback != null)
                {
                    callback(m_owner, state);
                }
            });
        }

        /// <summary>Publishes the body; the callback gets its public address, and runs only when that worked.</summary>
        public void Publish(Action<string> callback)
        {
            CloudHttp.Send(HTTPMethods.Post, m_owner.Url + "/body/publish", "application/vnd.kii.ObjectBodyPublicationRequest+json", new JObject(), (json, state) =>
            {
                string url = json != null ? (string)json["url"] : null;
                if (!state.ResponseSuccess || string.IsNullOrEmpty(url))
                {
                    CloudLog.Log("[kiicloud] publish body failed: " + state.ResponseCode);
                    return;
                }
                if (callback != null)
                {
                    callback(url);
                }
            });
        }
    }
}
