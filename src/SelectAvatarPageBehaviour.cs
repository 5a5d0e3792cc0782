/*
 * Avatar tab. Each activation shows the 3D avatar scene. The first time, it loads the scene from
 * the profile's avatar data behind the wait overlay; after that, it returns to the selected
 * avatar. Picking an avatar stores it in the local profile, sends it to the cloud and opens the
 * main menu. Custom avatars are made on an external web page, and the refresh button then reloads
 * the profile and forces a new load.
 */
using UnityEngine;

public class SelectAvatarPageBehaviour : TabContent
{
	[SerializeField] private Avatar3DSceneBehaviour _avatarSelectScene;
	[SerializeField] private GameObject _createCustomAvatarButton;
	[SerializeField] private GameObject _refreshButton;
	/// <summary>
	/// Set only in the scene's load callback, so it stays false until the first load finishes;
	/// refresh clears it to force a reload.
	/// </summary>
	private bool _isAvatarsLoaded;

	public sealed override void Activate()
	{
		base.Activate();

		if (ApplicationBehaviour.EnterAsGuest)
		{
			_createCustomAvatarButton.SetActive(false);
		}

		_avatarSelectScene.gameObject.SetActive(true);

		if (_isAvatarsLoaded)
		{
			_avatarSelectScene.GoToCurrentSelectedAvatar();
		}
		else
		{
			ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);
			_avatarSelectScene.Initialize(ApplicationBehaviour.Instance.CloudProvider.LocalUserProfile.avatar_data,
															() =>
															{
																ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(false);
																_isAvatarsLoaded = true;
															});
		}
	}

	public sealed override void Deactivate()
	{
		base.Deactivate();
		_avatarSelectScene.gameObject.SetActive(false);
	}

	public void OnAvatarChanged(string avatarUrl)
	{
		ApplicationBehaviour.Instance.CloudProvider.LocalUserProfile.avatar_data = avatarUrl;
		ApplicationBehaviour.Instance.CloudProvider.UpdateAvatar(avatarUrl);
		ApplicationBehaviour.Instance.UI.OpenMainMenu();
	}

	public void OnCreateCustomAvatar()
	{
		// The overlay stays up until refresh reloads the scene, whose load callback hides it.
		ApplicationBehaviour.Instance.UI.SetActiveAwaiterWindow(true);
		_refreshButton.SetActive(true);
		_createCustomAvatarButton.SetActive(false);
		Application.OpenURL(ApplicationBehaviour.EDITOR_LINK + @"/profile/avatar/");
	}

	public async void OnRefreshButtonClick()
	{
		await ApplicationBehaviour.Instance.CloudProvider.RefreshProfile();
		_isAvatarsLoaded = false;
		Activate();
		_createCustomAvatarButton.SetActive(true);
		_refreshButton.SetActive(false);
	}
}
