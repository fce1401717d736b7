/// <summary>
/// A bucket whose objects each carry a file (CloudObject.Body), such as the players' head pictures.
/// </summary>
public class CloudFileBucket : CloudBucket
{
    public CloudFileBucket(string name, BucketScope scope)
        : base(name, scope)
    {
    }
}
