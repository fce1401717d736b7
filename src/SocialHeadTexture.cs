using UnityEngine;

/// <summary>
/// A player's head on a view: one of the game's drawn heads ("Head1" to "Head6", or the number
/// alone), or a picture downloaded from its address (CloudLoginManager.DownLoadHead), with a
/// loading sign while it comes. Its parts are the children BeforeLoadingImg (the drawn head),
/// LoadingImg and HeadTexture (the picture); a part the view leaves out is made on first use.
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
    private UISprite m_beforeLoadingImg;
    private UISprite m_loadingImg;
    private UITexture m_headTexture;

    /// <summary>True once the object is destroyed: a download that ends later leaves it alone.</summary>
    public bool hasDestroyed { get; private set; }

    /// <summary>The drawn head, shown until a picture is there.</summary>
    public UISprite BeforeLoadingImg
    {
        get
        {
            EnsureParts();
            return m_beforeLoadingImg;
        }
    }

    /// <summary>The sign shown while a picture downloads.</summary>
    public UISprite LoadingImg
    {
        get
        {
            EnsureParts();
            return m_loadingImg;
        }
    }

    /// <summary>Shows a head: a picture address is downloaded, anything else names a drawn head.</summary>
    public void TryDisplayHead(string head)
    {
        EnsureParts();
        if (string.IsNullOrEmpty(head))
        {
            head = "Head1";
        }
        if (head.Contains("http"))
        {
            ShowSprite("Head1");
            CloudLoginManager.Instance.DownLoadHead(head, this);
            return;
        }
        int number;
        if (int.TryParse(head, out number))
        {
            head = "Head" + number;
        }
        ShowSprite(head);
    }

    public void StartLoadingHead()
    {
        EnsureParts();
        m_loadingImg.gameObject.SetActive(true);
        m_headTexture.gameObject.SetActive(false);
    }

    /// <summary>Shows the downloaded picture; without one the drawn head stays.</summary>
    public void EndLoadingHead(Texture2D img)
    {
        if (hasDestroyed)
        {
            return;
        }
        EnsureParts();
        m_loadingImg.gameObject.SetActive(false);
        if (img == null)
        {
            return;
        }
        m_headTexture.mainTexture = img;
        m_headTexture.gameObject.SetActive(true);
        m_beforeLoadingImg.gameObject.SetActive(false);
    }

    /// <summary>Shows an empty place instead of a head.</summary>
    public void HideImg()
    {
        EnsureParts();
        ShowSprite("Headunset");
    }

    private void ShowSprite(string spriteName)
    {
        m_beforeLoadingImg.spriteName = spriteName;
        m_beforeLoadingImg.gameObject.SetActive(true);
        m_loadingImg.gameObject.SetActive(false);
        m_headTexture.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        hasDestroyed = true;
    }

    private void EnsureParts()
    {
        if (m_beforeLoadingImg != null)
        {
            return;
        }
        m_beforeLoadingImg = Part<UISprite>("BeforeLoadingImg");
        m_loadingImg = Part<UISprite>("LoadingImg");
        m_headTexture = Part<UITexture>("HeadTexture");
        m_loadingImg.gameObject.SetActive(false);
        m_headTexture.gameObject.SetActive(false);
    }

    private T Part<T>(string partName) where T : Component
    {
        Transform child = UIToolkits.FindChild(transform, partName);
        if (child != null && child.GetComponent<T>() != null)
        {
            return child.GetComponent<T>();
        }
        GameObject go = child != null ? child.gameObject : new GameObject(partName);
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return go.AddComponent<T>();
    }
}
