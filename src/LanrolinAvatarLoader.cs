/*
 * Resolves an avatar URL into an instantiated avatar and reports it through OnCompleted. URLs
 * containing "Dummy" get a gendered dummy prefab, URLs with a bundled prefab under
 * Avatars/NewAvatars use that prefab, and the rest go to the ReadyPlayerMe AvatarLoader, whose
 * completion is forwarded.
 */
using System;
using UnityEngine;
using ReadyPlayerMe;

public class LanrolinAvatarLoader
{
    public AvatarLoader InternalLoader { get; private set; }

    public event EventHandler<CompletionEventArgs> OnCompleted;

    public LanrolinAvatarLoader()
    {
        InternalLoader = new AvatarLoader();
        // Forwards the internal loader's sender and arguments unchanged.
        InternalLoader.OnCompleted += (s, e) => { OnCompleted?.Invoke(s, e); };
    }

    public void LoadAvatar(string url, OutfitGender defaultAvatarGender)
    {
        if (url.Contains("Dummy"))
        {
            LoadDummyAvatar(defaultAvatarGender);
            return;
        }

        var readyPlayerMeUrl = url.Replace("/", "").Replace(":", "");
        
        var avatarPrefab = Resources.Load<GameObject>($"Avatars/NewAvatars/{readyPlayerMeUrl}");

        if(avatarPrefab != null)
        {
            var avatar = GameObject.Instantiate(avatarPrefab);

            var metadataHolder = avatar.AddComponent<AvatarMetadataHolder>();
            metadataHolder.URL = url;

            // Local prefabs complete synchronously inside LoadAvatar, with this object as sender
            // and metadata holding only the requested gender.
            OnCompleted?.Invoke(this, new CompletionEventArgs()
            {
                Avatar = avatar,
                Url = url,
                Metadata = new AvatarMetadata()
                { OutfitGender = defaultAvatarGender }
              
            });
        }
        else
        {
            InternalLoader.LoadAvatar(url);
        }
    }

    void LoadDummyAvatar(OutfitGender defaultAvatarGender)
    {
        // Masculine picks DummyMan and every other gender picks DummyWoman; that name, not the
        // URL, is reported as Url.
        string typeName = defaultAvatarGender == OutfitGender.Masculine ? "DummyMan" : "DummyWoman";
        var avatarPrefab = Resources.Load<GameObject>($"Avatars/{typeName}");
        var avatarObject = GameObject.Instantiate(avatarPrefab);

        var metadataHolder = avatarObject.AddComponent<AvatarMetadataHolder>();
        metadataHolder.URL = typeName;

        OnCompleted?.Invoke(this, new CompletionEventArgs()
        {
            Avatar = avatarObject,
            Url = typeName,
            Metadata = new AvatarMetadata()
            { OutfitGender = defaultAvatarGender }
        });
    }
}
