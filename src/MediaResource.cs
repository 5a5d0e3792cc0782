/*
 * Base class for downloadable media: Initialize stores a URL and classifies it by extension, Load
 * fetches the bytes over HTTPS into RawData, and subclasses turn RawData into a playable object
 * through GetPlayable. It also tracks selection and repeat flags, raising events only when a flag
 * actually changes.
 */
using System.Threading.Tasks;
using UnityEngine.Networking;
using System.IO;
using System;

public enum EMediaResourceType
{
    Uncknown,
    Image,
    Video,
    PDF,
    Model
}

public abstract class MediaResource
{
    public EMediaResourceType Type { get; private set; }
    public string URI { get; private set; }
    public byte[] RawData { get; private set; }
    public bool IsLoaded => RawData != null && RawData.Length > 0;
    protected object CachedPlayable;

    UnityWebRequest request;

    public abstract Task<object> GetPlayable();

    public void Initialize(string url) 
    {
        URI = url;
        Type = KnowResourceType(url);
    }

    public virtual void Dispose()
    {
        if (request != null)
        {
            request.Dispose();
        }
        RawData = null;
        CachedPlayable = null;
    }

    public static EMediaResourceType KnowResourceType(string uri)
    {
        // The comparison ignores case: "b.Png" gives ".PNG" and maps to Image, while an unlisted
        // extension such as ".gif" gives Uncknown.
        switch (Path.GetExtension(uri).ToUpperInvariant())
        {
            case ".JPG":
            case ".PNG":
                return EMediaResourceType.Image;

            case ".MP4":
            case ".AVI":
                return EMediaResourceType.Video;

            case ".PDF":
                return EMediaResourceType.PDF;

            case ".FBX":
            case ".OBJ":
                return EMediaResourceType.Model;
        }

        return EMediaResourceType.Uncknown;

    }

    public async Task Load()
    {
        // With an empty URI nothing is fetched and RawData keeps its value.
        if (!string.IsNullOrEmpty(URI))
        {
            if (request != null)
            {
                // Reloading disposes the previous request and also clears RawData and the cached
                // playable.
                Dispose();
            }

            if (!URI.Contains("https"))
            {
                URI = URI.Replace("http", "https");
            }

            // The slot taken here is returned in the finally block, so it is released even when
            // the request fails or throws.
            await LanrolinCloudProvider.AcquireHttpSlot();

            try
            {
                request = ApplicationBehaviour.Instance.CloudProvider.ConfigureGetRequestHTTPS(URI);

                await request.SendWebRequest();

                if (string.IsNullOrEmpty(request.error))
                {
                    RawData = request.downloadHandler.data;
                }
                else
                {
                    // RawData stays unset, so IsLoaded stays false, and the exception reaches the
                    // caller.
                    throw new ApplicationException($"Error while loading file: {URI}");
                }
            }
            finally
            {
                LanrolinCloudProvider.ReleaseHttpSlot();
            }
        }
    }


    #region Events
    public event Action<MediaResource, bool> SelectStatusChanged;

    public event Action<MediaResource, bool> RepeatableStatusChanged;

    public event Action<MediaResource, bool> RepeatableStatusChangedFromRemote;

    public bool IsRepeatable { get; private set; }

    public bool IsSelected { get; private set; }

    string _name;

    public string Name
    {
        get
        { 
            // The name is computed on first read and then kept, including the "UNCKNOWN" fallback,
            // even if URI changes later.
            if(string.IsNullOrEmpty(_name))
            {
                if (string.IsNullOrEmpty(URI))
                {
                    _name = "UNCKNOWN";
                }
                else
                {
                    _name = Path.GetFileNameWithoutExtension(URI);
                }
            }

            return _name;
        }
    }

    public virtual void SetSelectStatus(bool value)
    {
        if (IsSelected != value)
        {
            IsSelected = value;
            SelectStatusChanged?.Invoke(this, value);
        }
    }

    public virtual void SetRepeatableStatus(bool value, bool fromRemote = false)
    {
        if (IsRepeatable != value)
        {
            IsRepeatable = value;
            // Remote changes raise only RepeatableStatusChangedFromRemote and local changes raise
            // only RepeatableStatusChanged, so listeners can tell the two sources apart.
            if (fromRemote)
            {
                RepeatableStatusChangedFromRemote?.Invoke(this, value);
            }
            else
            {
                RepeatableStatusChanged?.Invoke(this, value);
            }
        }
    }
    #endregion
}
